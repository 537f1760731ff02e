/*
 * Stores a lock state and an unlock count for each of six unit classes, using a Locked, Unlocked
 * and Complete enum with the same numbers as Battle.Flag.
 */
using System;

[Serializable]
public class CompleteFlags {
	public enum Flag {
		Locked 		= 0,
		Unlocked	= 1,
		Complete	= 2,
	}
	
	public Flag swordman		= Flag.Locked;
	public int	swordmanUnlocks	= 0;
	
	public Flag lancer 			= Flag.Locked;
	public int	lancerUnlocks	= 0;
	
	public Flag heavy 			= Flag.Locked;
	public int	heavyUnlocks	= 0;
	
	public Flag infantry 		= Flag.Locked;
	public int	infantryUnlocks	= 0;
	
	public Flag thrower 		= Flag.Locked;
	public int	throwerUnlocks	= 0;
	
	public Flag archer			= Flag.Locked;
	public int  archerUnlocks	= 0;
	
}
