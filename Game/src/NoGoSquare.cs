/*
 * A highlight square that also carries a cover shielding type, fixed at construction and only
 * readable afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class NoGoSquare : HighlightSquare
{
    private CoverShieldingType m_ShieldingType; 
    
    public NoGoSquare(Color colour, CoverShieldingType shielding_type)
        : base(colour)
    {
        m_ShieldingType = shielding_type;
    }

    public CoverShieldingType GetShieldingType()
    {
        return m_ShieldingType;
    }
}
