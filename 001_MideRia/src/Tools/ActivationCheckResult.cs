namespace MideRia.Tools
{
    /// <summary>
    /// Activated is 0, so a default-initialized value reads as Activated.
    /// </summary>
    public enum ActivationCheckResult
    {
        Activated,
        NeedsReregister
    }
}
