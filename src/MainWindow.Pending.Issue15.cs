using System.Windows;
using System.Windows.Controls;
using planet_tweaks.Domain;

namespace planet_tweaks;

/// <summary>
/// Pending members of the Planet Profiles page (issue 15), to be replaced by the real code.
/// </summary>
public partial class MainWindow
{
    private bool _isLoggedIn;

    private Task RenderPlanetProfilesAsync() => throw new NotImplementedException();

    private Task SaveCurrentSetupAsProfileAsync() => throw new NotImplementedException();

    private Task RunProfilePipelineAsync(PlanetProfile p) => throw new NotImplementedException();

    private void ProfileOverlayDone_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private Task ImportProfileFromFileAsync() => throw new NotImplementedException();

    private Task ExportProfileToFileAsync(PlanetProfile p) => throw new NotImplementedException();

    private Task DeleteLocalProfileAsync(string idOrName) => throw new NotImplementedException();

    private Border CreateMetaTag(string text) => throw new NotImplementedException();

    private void RunLoginFlow() => throw new NotImplementedException();
}
