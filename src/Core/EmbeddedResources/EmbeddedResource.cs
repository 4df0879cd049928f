namespace Core.EmbeddedResources
{
    /// <summary>
    /// Payloads embedded in the exe, each as the manifest resource SetupRST.Payload.&lt;member&gt;.
    /// </summary>
    public enum EmbeddedResource
    {
        VmdDriver,
        LegacyDriver,
        HsaComponent,
        HsaExtension,
        PinningComponent,
        Smoi,
        SmoiLauncher,
        License,
        DowngradeGuardPackage
    }
}
