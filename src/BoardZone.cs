using UnityEngine;

/// <summary>
/// One cell of the board. A hole holds no gem; gems fall through it. A hole made while the board
/// is played (a bomb running out) shows pooled hole art, which the board places over the cell.
/// </summary>
public class BoardZone
{
    public const string HOLE_POOL_NAME = "BoardHole";

    public int row;
    public int column;
    public bool isHole;
    public GameObject holeArt;

    public BoardZone(int row, int column, bool isHole)
    {
        this.row = row;
        this.column = column;
        SetHole(isHole);
    }

    public void SetHole(bool hole)
    {
        isHole = hole;

        if (hole)
        {
            if (holeArt == null)
            {
                holeArt = PoolManager.Instance.Get(HOLE_POOL_NAME);
            }
        }
        else
        {
            Release();
        }
    }

    /// <summary>
    /// Gives the hole art back to the pool.
    /// </summary>
    public void Release()
    {
        if (holeArt != null)
        {
            PoolManager.Instance.Return(holeArt);
            holeArt = null;
        }
    }
}
