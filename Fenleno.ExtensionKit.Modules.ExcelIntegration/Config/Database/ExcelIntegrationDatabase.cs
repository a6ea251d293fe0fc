namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.Database
{
    /// <summary>
    /// <see cref="ExcelIntegrationDatabase"/> Is an enumeration of the database options supported by Excel Integration
    /// </summary>
    public enum ExcelIntegrationDatabase
    {
        #region Parameters

        /// <summary>
        /// Microsoft SQL Server enum entry
        /// </summary>
        SqlServer,

        #endregion
    }
}
