/*
 * Finds resource files by name, first in a stored assembly's manifest resources and then on disk,
 * and decodes streams into images; UseHMComponents replaces the stored assembly, so lookups made
 * before it use the default.
 */
using System.Reflection;
using ELBELIA.Debug;
using Microsoft.Maui.Graphics.Platform;
using IImage = Microsoft.Maui.Graphics.IImage;

namespace ELBELIA.Components.Maui;

public static class MainAssembly
{
    private static Assembly m_Assembly = System.Reflection.Assembly.GetCallingAssembly();

    public static Stream GetResourceFileStream(string fileName)
    {
        HMDebug.Verify(fileName != null);

        // Suffix match: "logo.png" finds "App.Images.logo.png", and if several names match, the
        // first one listed wins.
        var lstr = m_Assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(fileName));
        if(lstr != null)
        {
            Stream? pStream = m_Assembly.GetManifestResourceStream(lstr);

            HMDebug.Verify(pStream != null);

            return pStream;
        }

        // A name that is not an existing absolute path is reported, yet the open below still runs.
        if (!(Path.IsPathRooted(fileName) && File.Exists(fileName)))
        {
            HMDebug.Verify(false, "Failed to load image resource: " + fileName);
        }

        return File.OpenRead(fileName);
    }

    public static IImage? GetImage(Stream stream)
    {
        try
        {
            return PlatformImage.FromStream(stream);
        }
        catch (Exception)
        {
            // Any decoding failure becomes null.
            return null;
        }
    }

    public static MauiAppBuilder UseHMComponents(this MauiAppBuilder builder, Assembly assembly)
    {
        m_Assembly = assembly;
        return builder.ConfigureMauiHandlers(handlers =>
        {
        });
    }
}
