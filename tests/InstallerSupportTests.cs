/*
 * Fills the deployment script resource with an algorithm name and a bare class identifier, then
 * checks that it parses as an Analysis Services Alter command whose server properties enable that
 * algorithm and set its CLSID.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SetupHelper.Tests
{
    public class InstallerSupportTests
    {
        [Fact]
        public void TheDeploymentScriptIsXmlaThatEnablesThePlugin()
        {
            var script = string.Format(Resources.DeploymentScript, "Caldeto_Support_Vector_Machine", "F9B1928C-53CC-11DC-92D2-51C855D89593");

            var alter = XDocument.Parse(script).Root;
            XNamespace engine = "http://schemas.microsoft.com/analysisservices/2003/engine";
            Assert.Equal(engine + "Alter", alter.Name);
            var properties = alter.Descendants(engine + "ServerProperty")
                .ToDictionary(p => p.Element(engine + "Name").Value, p => p.Element(engine + "Value").Value);
            Assert.Equal("1", properties[@"DataMining\Algorithms\Caldeto_Support_Vector_Machine\Enabled"]);
            // The identifier is passed without braces, so the braces in the expected value must
            // come from the resource text around the placeholder.
            Assert.Equal("{F9B1928C-53CC-11DC-92D2-51C855D89593}", properties[@"DataMining\Algorithms\Caldeto_Support_Vector_Machine\CLSID"]);
        }
    }
}
