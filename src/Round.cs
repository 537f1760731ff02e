/// <summary>
/// Stores the tuning of one enemy round as serializable data: paired item counts, two Vector2
/// ranges, the moons needed for a goldrush, the round length, the enemy count and one UnitSI per
/// unit class. GetClass maps a UnitClass to its UnitSI. GetFavouredEnemyUnit scans the classes
/// through GetClass to find the most likely class above m_favouriteUnitPercentageNeeded and turns
/// its probability into a number of enemies.
/// </summary>
[System.Serializable]
public class Round
{

    /// <summary>
    /// Probabilities are on a 0 to 100 scale, matching the threshold and the division by 100 in
    /// GetFavouredEnemyUnit. Six classes at the default 16.6 sum to 99.6.
    /// </summary>
    [System.Serializable]
    public class UnitSI
    {

        //should be one between 2 and (archers max level)
        public UnityEngine.Vector2 m_levelRange = UnityEngine.Vector2.one;
        
        //this units probability for using this unit type
        public float m_probability = 16.6f;

        public UnitSI()
        {
        }
    }
    
    public int m_pBomb = 0;
    public int m_mBomb = 0;
    public int m_pGoo = 0;
    public int m_mGoo = 0;
    public int m_pFreeze = 0;
    public int m_mFreeze = 0;
    public int m_pMoon = 0;
    public int m_mMoon = 0;
    public int m_pRock = 0;
    public int m_mRock = 0;
    public int m_pGold = 0;
    public int m_mGold = 0;
    public int m_pMedallion = 0;
    public int m_mMedallion = 0;
    public int m_pBuff = 0;
    public int m_mBuff = 0;

    public UnityEngine.Vector2 m_rBomb = UnityEngine.Vector2.zero;
    public UnityEngine.Vector2 m_rFreeze = UnityEngine.Vector2.zero;

    //moons needed to achieve a goldrush
    public int m_lMoon = 2;

    //how long the round last
    public int m_roundTime = 60;

    //Number of units in this round
    public int m_enemyUnits = 10;

    //favourite unit percentage needed to have a favourite unit
    public float m_favouriteUnitPercentageNeeded = 40f;

    //archer settings
    public UnitSI m_archer = new UnitSI();

    //swordman settings
    public UnitSI m_swordman = new UnitSI();

    //heavy settings
    public UnitSI m_heavy = new UnitSI();

    //thrower settings
    public UnitSI m_thrower = new UnitSI();

    //lancer settings
    public UnitSI m_lancer = new UnitSI();

    //infantry settings
    public UnitSI m_infantry = new UnitSI();

    /// <summary>
    /// Any class not listed, including None, returns the swordman settings, so the result is never
    /// null.
    /// </summary>
    public UnitSI GetClass(UnitClass in_c)
    {
        switch (in_c)
        {
            case UnitClass.Swordman:
                return m_swordman;
            case UnitClass.Archer:
                return m_archer;
            case UnitClass.Infantry:
                return m_infantry;
            case UnitClass.Thrower:
                return m_thrower;
            case UnitClass.Heavy:
                return m_heavy;
            case UnitClass.Lancer:
                return m_lancer;
        }
        return m_swordman;
    }

    /// <summary>
    /// A class qualifies only if it is strictly above the threshold, and ties keep the earlier
    /// class. Example: 10 enemies, one scanned class at 55 and the rest at 16.6 give that class and
    /// numUnits ceil(10 × 0.55) = 6. With the defaults nothing beats 40, so the result is None and
    /// numUnits 0. Clamp01 caps the share at 100%.
    /// </summary>
    public UnitClass GetFavouredEnemyUnit(out int numUnits)
    {
        numUnits = 0;
        int classCount = (int)UnitClass.HeroUnitClassCount;
        float probability = 0f;
        float bestProbability = 0f;
        UnitClass result = UnitClass.None;
        for (int i = 0; i < classCount; i++)
        {
            probability = this.GetClass((UnitClass)i).m_probability;
            if (probability > this.m_favouriteUnitPercentageNeeded && probability > bestProbability)
            {
                result = (UnitClass)i;
                bestProbability = probability;
            }
        }
        if (result != UnitClass.None)
        {
            bestProbability = UnityEngine.Mathf.Clamp01(bestProbability / 100f);
            numUnits = UnityEngine.Mathf.CeilToInt(this.m_enemyUnits * bestProbability);
        }
        return result;
    }
}
