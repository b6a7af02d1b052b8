namespace Alpha.Tescil.Model.Entities
{
    /// <summary>The outgoing side of a transfer; it is stored as a TescilDevir.</summary>
    public class TescilDevirCikan : TescilDevir
    {
    }
}
