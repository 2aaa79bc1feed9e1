/*
 * Picks one of three fixed Platform singletons when the type is first used and exposes its Id,
 * Name and resource dictionary URI through static forwarding properties. Each subclass holds its
 * own static Instance, and GetPlatform chooses among them by matching a constant against each
 * subclass's Identifier, ignoring case.
 */
using System;

namespace SetupHelper.Platform
{
    public static class ApplicationPlatform
    {
        /// <summary>
        /// Evaluated once, on first use of ApplicationPlatform; Id, Name and Resources below all
        /// read from this same object.
        /// </summary>
        public static Platform Instance { get; } = GetPlatform();

        /// <summary>
        /// Builds a new array on each call in the order Pelvato, IxmeVex, DrasaTec, so callers can
        /// alter it without touching the singletons.
        /// </summary>
        public static Platform[] All()
        {
            return new Platform[]
            {
                Pelvato.Instance,
                IxmeVex.Instance,
                DrasaTec.Instance,
            };
        }

        public static string Id => Instance.Id;

        public static string Name => Instance.Name;

        public static Uri Resources => Instance.Resources;

        /// <summary>
        /// With proxyType fixed to "DrasaTec", the IxmeVex test fails and the DrasaTec test
        /// matches, so DrasaTec.Instance is returned; the blank and fallback branches both lead to
        /// Pelvato.
        /// </summary>
        private static Platform GetPlatform()
        {
            const string proxyType = "DrasaTec";

            if (string.IsNullOrWhiteSpace(proxyType))
            {
                return Pelvato.Instance;
            }
            
            if (proxyType.Equals(IxmeVex.Identifier, StringComparison.OrdinalIgnoreCase))
            {
                return IxmeVex.Instance;
            }

            if (proxyType.Equals(DrasaTec.Identifier, StringComparison.OrdinalIgnoreCase))
            {
                return DrasaTec.Instance;
            }

            return Pelvato.Instance;
        }
    }

    /// <summary>
    /// Id is the key GetPlatform matches on, while Name is display text that can differ from it,
    /// e.g. "LorreVia" for IxmeVex.
    /// </summary>
    public abstract class Platform
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract Uri Resources { get; }
    }
    
    public class IxmeVex : Platform
    {
        public const string Identifier = "IxmeVex";
        public static readonly Platform Instance = new IxmeVex();

        public override string Id => Identifier;

        public override string Name => "LorreVia";

        /// <summary>
        /// Relative component URI into the SetupHelper assembly; a new Uri is built on every read.
        /// </summary>
        public override Uri Resources => new Uri("/SetupHelper;component/Resources/IxmeVex/Resources.xaml", UriKind.RelativeOrAbsolute);
    }

    public class DrasaTec : Platform
    {
        public const string Identifier = "DrasaTec";
        public static readonly Platform Instance = new DrasaTec();

        public override string Id => Identifier;

        public override string Name => "drasaTec";

        public override Uri Resources => new Uri("/SetupHelper;component/Resources/DrasaTec/Resources.xaml", UriKind.RelativeOrAbsolute);
    }
        
    public class Pelvato : Platform
    {
        public const string Identifier = "Pelvato";
        public static readonly Platform Instance = new Pelvato();

        public override string Id => Identifier;

        public override string Name => Identifier;

        public override Uri Resources => new Uri("/SetupHelper;component/Resources/Pelvato/Resources.xaml", UriKind.RelativeOrAbsolute);
    }
}
