// Temporary: stands in for the FunctionSettingPage fragments while they are left out of the build (see ECToolSetup.csproj).
namespace ECToolSetup.Pages
{
    public sealed partial class FunctionSettingPage : Windows.UI.Xaml.Controls.Page
    {
    }
}
