namespace QECommon
{
    /// <summary>
    /// Products whose names select their own defaults.
    /// </summary>
    public enum ProductId
    {
        Q950BaseStation,
        Q950XBaseStation,
    }
}
