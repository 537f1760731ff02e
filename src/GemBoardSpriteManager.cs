using UnityEngine;

/// <summary>
/// Holds the board's frame and tile sprites and switches them to their gold skins during a gold
/// rush. A sprite's gold skin is its name with "_Gold" added (as "Board_TimeCounter_Gold").
/// </summary>
public class GemBoardSpriteManager : MonoBehaviour
{
    public tk2dSprite[] m_sprites = new tk2dSprite[0];
    public string[] m_spriteNames = new string[0];

    private bool m_isGold = false;

    public void SetGold(bool gold)
    {
        if (m_isGold == gold)
        {
            return;
        }

        m_isGold = gold;

        int count = Mathf.Min(m_sprites.Length, m_spriteNames.Length);
        for (int i = 0; i < count; i++)
        {
            if (m_sprites[i] != null)
            {
                m_sprites[i].SetSprite(gold ? m_spriteNames[i] + "_Gold" : m_spriteNames[i]);
            }
        }
    }
}
