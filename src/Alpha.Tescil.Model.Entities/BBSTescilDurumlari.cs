namespace Alpha.Tescil.Model.Entities
{
    /// <summary>The states of a transfer; DevirVarmi is General.ParamEvet when the transfer moves stock.</summary>
    public class BBSTescilDurumlari
    {
        public int DevirVarmi { get; set; }
    }
}
