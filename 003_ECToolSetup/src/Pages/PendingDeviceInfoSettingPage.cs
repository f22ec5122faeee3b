// Temporary: stands in for the DeviceInfoSettingPage fragments while they are left out of the build (see ECToolSetup.csproj).
namespace ECToolSetup.Pages
{
    public sealed partial class DeviceInfoSettingPage : Windows.UI.Xaml.Controls.Page
    {
    }
}
