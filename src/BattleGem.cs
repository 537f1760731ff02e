using UnityEngine;
using System;
using System.Collections.Generic;
using Briteto;

/// <summary>
/// One pooled gem of the board. BoardManager owns its place in the grid (m_row, m_column,
/// m_fallSpaces, m_flag, m_inUse) and moves its transform; the gem keeps its type, its look and
/// the rules of its type (what may be swapped, matched, gooed, broken by a neighbour's blast).
/// The board drives it once per frame through NewUpdate instead of a Unity Update.
/// </summary>
public class BattleGem : MonoBehaviour
{
    /// <summary>
    /// Sprite names in the gem atlas, one per gem type.
    /// </summary>
    public enum SpriteNames
    {
        GemRed,
        GemBlue,
        GemGreen,
        GemYellow,
        GemPurple,
        GemOrange,
        GemTime,
        GemRock,
        GemRainbow,
        GemFrozen,
        GemGoo,
    }

    // Size of one gem in board units. The board spaces its cells by these plus its gemSpacer.
    public static float Width   = 1f;
    public static float Height  = 1f;

    /* Grid data, written by BoardManager */
    public int m_row            = -1;
    public int m_column         = -1;
    public int m_flag           = 0;
    public int m_fallSpaces     = 0;
    public bool m_inUse         = false;

    /* Type data */
    public GemType m_gemType        = GemType.Red;
    public GemSubType m_subType     = GemSubType.Standard;
    public bool m_breakable         = true;
    public bool m_swappable         = true;
    // False from the moment the gem is told to explode until it is given a new type.
    public bool m_alive             = true;
    // Frozen: neighbouring blasts still needed before the ice breaks.
    public int m_matches            = 0;
    // Bomb: settled swaps left before it blows a hole in the board.
    public int m_moves              = 0;

    /* Art */
    public tk2dSprite m_sprite;             // the gem itself
    public tk2dSprite m_subTypeSprite;      // coin, medallion, buff or bomb on top of the gem
    public tk2dTextMesh m_countText;        // bomb moves or ice hits left
    public GameObject m_highlight;          // hint arrow, turned to the swap direction
    public GameObject m_gooSpread;          // goo reaching out to a neighbour; the board turns and shows it
    public float m_gooSpreadTime    = 0.5f; // seconds the goo spread stays shown
    public string m_explodeAudio    = string.Empty; // audio event played, pitched up by the combo spree, when the gem bursts

    private bool m_selected         = false;
    private PoolObject m_selectEfx  = null;
    private eDirection m_matchDir   = eDirection.None;
    private float m_gooSpreadTimer  = 0f;
    // Counts type changes, so a delayed blast that lands after the gem came back does not hide it.
    private int m_generation        = 0;
    private bool m_burst            = false;

    private class PendingExplosion
    {
        public float delay;
        public float pitch;
        public int generation;
        public Action<BattleGem> onDone;
    }

    private List<PendingExplosion> m_pending = new List<PendingExplosion>();

    public bool Selected
    {
        get { return m_selected; }
    }

    /// <summary>
    /// Runs the gem's timers: delayed blasts, the selection effect following the gem and the goo
    /// spread hiding itself again.
    /// </summary>
    public void NewUpdate()
    {
        float dt = Time.deltaTime;

        // A blast fires its callback when its own delay has passed. Every blast is kept apart, so
        // a gem told to explode twice (a match, then a double rainbow) reports back twice.
        for (int i = 0; i < m_pending.Count; i++)
        {
            PendingExplosion p = m_pending[i];
            p.delay -= dt;
            if (p.delay <= 0f)
            {
                m_pending.RemoveAt(i);
                i--;
                Burst(p.pitch, p.generation, p.onDone);
            }
        }

        if (m_selected && m_selectEfx != null)
        {
            Vector3 pos = transform.position;
            m_selectEfx.transform.position = new Vector3(pos.x, pos.y, pos.z - 0.1f);
        }

        if (m_gooSpread.activeSelf)
        {
            m_gooSpreadTimer += dt;
            if (m_gooSpreadTimer >= m_gooSpreadTime)
            {
                m_gooSpreadTimer = 0f;
                m_gooSpread.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows the gem's art again when it is alive but still hidden, as after a late blast.
    /// </summary>
    public void IsInvisibleCheck()
    {
        if (m_alive && !m_sprite.gameObject.activeSelf)
        {
            m_burst = false;
            ShowArt(true);
        }
    }

    public void Highlight()
    {
        // The hint points the way the gem has to be swiped.
        float angle = 0f;
        switch (m_matchDir)
        {
            case eDirection.Up:     angle = 90f;  break;
            case eDirection.Left:   angle = 180f; break;
            case eDirection.Down:   angle = 270f; break;
        }
        m_highlight.transform.localEulerAngles = new Vector3(0f, 0f, angle);
        m_highlight.SetActive(true);
    }

    public void Dehighlight()
    {
        m_highlight.SetActive(false);
    }

    public void SetMatchDir(eDirection dir)
    {
        m_matchDir = dir;
    }

    /// <summary>
    /// Sets the type data only. The board may try several types before it keeps one with
    /// ConfirmGemType.
    /// </summary>
    public void AssignGemType(GemType type, GemSubType subType)
    {
        m_gemType = type;
        m_subType = subType;
    }

    /// <summary>
    /// Keeps the assigned type: the gem is alive again, takes the rules of its type and shows it.
    /// Ice hits (m_matches) and bomb moves (m_moves) are set by the board before this.
    /// </summary>
    public void ConfirmGemType()
    {
        m_alive = true;
        m_burst = false;
        m_generation++;

        switch (m_gemType)
        {
            // Time and rock gems are carried down to the edge: they can be swapped but never match.
            case GemType.Time:
            case GemType.Destructible:
                m_breakable = false;
                m_swappable = true;
                break;
            // Ice and goo hold their cell until a neighbouring blast clears them.
            case GemType.Frozen:
            case GemType.Goo:
                m_breakable = false;
                m_swappable = false;
                break;
            default:
                m_breakable = true;
                m_swappable = true;
                break;
        }

        m_sprite.SetSprite(SpriteFor(m_gemType).ToString());
        m_gooSpread.SetActive(false);

        Dehighlight();
        ShowArt(true);
    }

    /// <summary>
    /// Bombs count down by negative amounts after each settled swap.
    /// </summary>
    public void AddMoves(int amount)
    {
        m_moves += amount;
        UpdateCount();
    }

    /// <summary>
    /// Marks the gem selected and puts the given selection effect on it.
    /// </summary>
    public void Select(PoolObject efx)
    {
        m_selected = true;
        m_selectEfx = efx;

        if (efx != null)
        {
            Vector3 pos = transform.position;
            efx.transform.position = new Vector3(pos.x, pos.y, pos.z - 0.1f);
            efx.GetComponent<AnimRendererController>().SetActive(true);
        }
    }

    public void Deselect()
    {
        if (m_selectEfx != null)
        {
            m_selectEfx.GetComponent<AnimRendererController>().SetActive(false);
        }

        m_selected = false;
        m_selectEfx = null;
    }

    /// <summary>
    /// Blows the gem up after delay seconds. onDone is called for every call, once its own delay
    /// has passed, even when the gem was already exploding: a double rainbow counts its gems back
    /// through it.
    /// </summary>
    public void Explode(float delay, float pitch, Action<BattleGem> onDone = null)
    {
        m_alive = false;
        Dehighlight();

        if (delay <= 0f)
        {
            Burst(pitch, m_generation, onDone);
            return;
        }

        PendingExplosion p = new PendingExplosion();
        p.delay = delay;
        p.pitch = pitch;
        p.generation = m_generation;
        p.onDone = onDone;
        m_pending.Add(p);
    }

    /// <summary>
    /// True when a blast will still break this gem: it is not exploding already and it is a gem
    /// that matches (time, rock, ice and goo are collected, not broken).
    /// </summary>
    public bool Explodeable()
    {
        return m_alive && m_breakable;
    }

    /// <summary>
    /// Told that a neighbour exploded. Rock and goo break at once; ice breaks when its hits are
    /// used up.
    /// </summary>
    public bool AdjacentExplode()
    {
        if (!m_alive)
        {
            return false;
        }

        switch (m_gemType)
        {
            case GemType.Destructible:
            case GemType.Goo:
                return true;
            case GemType.Frozen:
                if (m_matches > 0)
                {
                    m_matches--;
                    UpdateCount();
                    return false;
                }
                return true;
        }

        return false;
    }

    /// <summary>
    /// Goo only takes over plain coloured gems that sit still.
    /// </summary>
    public bool IsGooable()
    {
        if (!m_alive || m_inUse || m_subType != GemSubType.Standard)
        {
            return false;
        }

        switch (m_gemType)
        {
            case GemType.Red:
            case GemType.Green:
            case GemType.Blue:
            case GemType.Yellow:
            case GemType.Purple:
            case GemType.Orange:
                return true;
        }

        return false;
    }

    private void Burst(float pitch, int generation, Action<BattleGem> onDone)
    {
        // The art is hidden only if the gem has not been given a new type since it was told to
        // explode, and only once.
        if (generation == m_generation && !m_burst && !m_alive)
        {
            m_burst = true;
            ShowArt(false);
            // The battle's BreakGem objectives count each broken gem.
            if (User.Instance.m_currentBattle != null)
                User.Instance.m_currentBattle.OnGemBreak(m_gemType, m_subType);

            if (m_explodeAudio != string.Empty)
            {
                AudioParams audioParams = new AudioParams();
                audioParams.m_pitch = 1f + pitch;
                Briteto.EventManager.Instance.AddEvent(new EventAudio(m_explodeAudio, audioParams).AsEvent);
            }
        }

        if (onDone != null)
        {
            onDone(this);
        }
    }

    private void ShowArt(bool show)
    {
        m_sprite.gameObject.SetActive(show);

        bool hasSub = show && m_subType != GemSubType.Standard;
        m_subTypeSprite.gameObject.SetActive(hasSub);
        if (hasSub)
        {
            m_subTypeSprite.SetSprite("Gem" + m_subType.ToString());
        }

        if (show)
        {
            UpdateCount();
        }
        else
        {
            m_countText.gameObject.SetActive(false);
        }
    }

    private void UpdateCount()
    {
        if (m_subType == GemSubType.Bomb)
        {
            m_countText.gameObject.SetActive(true);
            m_countText.text = Mathf.Max(m_moves, 0).ToString();
        }
        else if (m_gemType == GemType.Frozen)
        {
            m_countText.gameObject.SetActive(true);
            m_countText.text = m_matches.ToString();
        }
        else
        {
            m_countText.gameObject.SetActive(false);
        }
    }

    private static SpriteNames SpriteFor(GemType type)
    {
        switch (type)
        {
            case GemType.Time:          return SpriteNames.GemTime;
            case GemType.Destructible:  return SpriteNames.GemRock;
            case GemType.Rainbow:       return SpriteNames.GemRainbow;
            case GemType.Frozen:        return SpriteNames.GemFrozen;
            case GemType.Goo:           return SpriteNames.GemGoo;
            default:                    return type.AsSpriteName();
        }
    }
}
