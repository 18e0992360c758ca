/*
 * Reads a named embedded resource from the assembly that holds this code into a byte array,
 * returning null when no resource has that name.
 */
using System.Reflection;
using System.IO;


namespace EntitiesResources
{
	class ResourceLoader
	{
		public static byte[] LoadEmbeddedResource(string filename)
		{
			var assembly = Assembly.GetExecutingAssembly();
			var resourcePath = GetFullResourcePath(assembly, filename);

			using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
			{
				if (stream == null)
				{
					return null;
				}

				byte[] bytes = new byte[stream.Length];
				stream.Read(bytes, 0, bytes.Length);

				return bytes;
			}
		}

		private static string GetFullResourcePath(Assembly assembly, string resourcePath)
		{
			// For example, "Resources.Bruno.entities" becomes the assembly name, a dot, then that
			// path.
			return string.Format("{0}.{1}", assembly.GetName().Name, resourcePath);
		}
	}
}
