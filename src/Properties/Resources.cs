using System.IO;

namespace LansaLin.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The Hack Regular font file, embedded in the assembly.
        /// </summary>
        internal static byte[] Font_HackRegular
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("LansaLin.Properties.Resources.Font_HackRegular"))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
