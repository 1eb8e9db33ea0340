public class Hover : Vehicle
{
    /// <summary>
    /// A hovering vehicle: the hover tanks of the levels and the frontend city's traffic.
    /// </summary>
    public Hover( VehicleDef def )
        : base( def )
    {
    }
}
