/*
 * Reads an embedded resource of the running assembly by its manifest name and returns its whole
 * content as a byte array, copied through a memory stream.
 */
namespace InstHost
{
    using System.IO;
    using System.Reflection;

    public static class ResourcesProvider
    {
        public static byte[] GetResource(string name)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
