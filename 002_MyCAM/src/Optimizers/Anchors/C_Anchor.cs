/*
 * Records an anchor as a type plus a stored value, so that a position set against one length can
 * be recomputed against another. Set and SetPosition turn a position into _value through
 * Calculate. GetPosition applies the inverse formula to a new length and stores that length. The
 * round trip holds only when both calls use the same isrightside.
 */
namespace MyCAM.Optimizers.Anchors;

public class C_Anchor
{
    private double _length, _position, _value;

    #region Constructor
    public C_Anchor()
    {
        Type = TypeOfAnchor.None;
    }
    #endregion

    #region Set Methods
    public TypeOfAnchor Type { get; set; }

    public double Position => _position;
    public double Length { get => _length; set => _length = value; }


    /// <summary>
    /// A length of -1 keeps the stored length, and the new position is converted using that stored
    /// length.
    /// </summary>
    public void Set(TypeOfAnchor type, double position, double length = -1, bool isrightside = false)
    {
        Type = type;
        if (length != -1) _length = length;
        SetPosition(position, isrightside);
    }

    public void SetPosition(double position, bool isrightside)
    {
        _position = position;
        _value = Calculate(_length, _position, isrightside);
    }

    /// <summary>
    /// Example with length 100 and position 30, not right side: Left stores 30 and returns 30 for
    /// length 200. Right stores 70 and returns 200-70=130. Proportional stores 100/30 and returns
    /// 200*30/100=60.
    /// </summary>
    public double GetPosition(double Length, bool isrightside)
    {
        _length = Length;

        return Type switch
        {
            TypeOfAnchor.Left => isrightside ? Length - _value : _value,
            TypeOfAnchor.Right => isrightside ? _value : Length - _value,
            TypeOfAnchor.Proportional => Length / _value,
            _ => _value,
        };
    }

    /// <summary>
    /// Follows the enum order, and any value outside the enum gives 0 like None.
    /// </summary>
    public int GetIndex()
    {
        return Type switch
        {
            TypeOfAnchor.None => 0,
            TypeOfAnchor.Left => 1,
            TypeOfAnchor.Right => 2,
            TypeOfAnchor.Proportional => 3,
            _ => 0,
        };
    }
    #endregion

    /// <summary>
    /// With isrightside the Left and Right formulas swap, so positions are measured from the other
    /// end. None keeps the position unchanged.
    /// </summary>
    private double Calculate(double Length, double Position, bool isrightside)
    {
        return Type switch
        {
            TypeOfAnchor.Left => isrightside ? Length - Position : Position,
            TypeOfAnchor.Right => isrightside ? Position : Length - Position,
            TypeOfAnchor.Proportional => Length / Position,
            _ => Position,
        };
    }

    /// <summary>
    /// Matching is exact and case-sensitive, and any other string gives None.
    /// </summary>
    public static TypeOfAnchor GetType(string type)
    {
        return type switch
        {
            "Left" => TypeOfAnchor.Left,
            "Right" => TypeOfAnchor.Right,
            "Proportional" => TypeOfAnchor.Proportional,
            _ => TypeOfAnchor.None,
        };
    }

    #region Types
    public enum TypeOfAnchor { None, Left, Right, Proportional }
    #endregion
}
