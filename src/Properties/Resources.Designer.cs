namespace InDesignPluginInstaller.Properties
{
  using System.Drawing;
  using System.Globalization;
  using System.IO;
  using System.Resources;

  /// <summary>
  /// Reads Properties\Resources.resx. Background2 is stored as bytes, so the exe needs no
  /// resource reader beyond the framework's own.
  /// </summary>
  internal class Resources
  {
    private static ResourceManager resourceMan;

    internal static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
        {
          resourceMan = new ResourceManager("InDesignPluginInstaller.Properties.Resources", typeof(Resources).Assembly);
        }
        return resourceMan;
      }
    }

    internal static CultureInfo Culture { get; set; }

    internal static Bitmap Background2
    {
      get
      {
        byte[] data = (byte[])ResourceManager.GetObject("Background2", Culture);
        return new Bitmap(new MemoryStream(data));
      }
    }
  }
}
