namespace SetupHelper
{
    /// <summary>
    /// The texts that InstallerSupport uses to register the plug-in algorithm with an Analysis
    /// Services server.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// XMLA that enables the plug-in algorithm {0} on the server and gives it the COM class
        /// {1}; a format string, so literal braces are doubled.
        /// </summary>
        internal const string DeploymentScript =
@"<Alter AllowCreate=""true"" ObjectExpansion=""ObjectProperties"" xmlns=""http://schemas.microsoft.com/analysisservices/2003/engine"">
  <Object />
  <ObjectDefinition>
    <Server>
      <ServerProperties>
        <ServerProperty>
          <Name>DataMining\Algorithms\{0}\Enabled</Name>
          <Value>1</Value>
        </ServerProperty>
        <ServerProperty>
          <Name>DataMining\Algorithms\{0}\CLSID</Name>
          <Value>{{{1}}}</Value>
        </ServerProperty>
      </ServerProperties>
    </Server>
  </ObjectDefinition>
</Alter>";

        internal const string ServerError = "Plug-in registration on server {0} failed";

        internal const string ManualRegistration =
            "The plug-in algorithm could not be registered automatically. To register it by hand, connect to the server in SQL Server Management Studio, "
            + "open its properties, show the advanced properties, set DataMining\\Algorithms\\Caldeto_Support_Vector_Machine\\Enabled to true "
            + "and its CLSID to {F9B1928C-53CC-11DC-92D2-51C855D89593}, then restart the Analysis Services service.";
    }
}
