/// <summary>
/// Four quadrants numbered Front 0, Side_Left 1, Side_Right 2 and Rear 3.
/// </summary>
public enum Quadrant
{
    Front = 0,
    Side_Left,
    Side_Right,
    Rear
};
