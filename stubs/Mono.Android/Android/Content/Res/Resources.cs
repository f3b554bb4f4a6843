// Stand-in for Android.Content.Res: the configuration (font scale) an app's resources are read with.
namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Configuration(Configuration o)
        {
            FontScale = o.FontScale;
        }

        /// <summary>The user's text size setting; 1 is 100%.</summary>
        public float FontScale { get; set; } = 1;
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources(new Configuration());

        internal Resources(Configuration configuration)
        {
            Configuration = configuration;
        }

        public Configuration Configuration { get; }
    }
}
