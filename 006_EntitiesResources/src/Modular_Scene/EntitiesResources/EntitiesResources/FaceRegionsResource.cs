/*
 * Reads embedded text resources as ASCII, either whole or as lines. Nothing is cached, so each
 * call loads the resource again.
 */
using System;
using System.Text;

namespace EntitiesResources
{
	public static class FaceRegionsResource
	{
		public const string REGIONS_GEOMETRY_RESOURCE_PATH = "Resources.face_regions.txt";
		public const string REGIONS_PROJECTION_RESOURCE_PATH = "Resources.face_regions_proj.txt";

		public static string ReadFaceRegionsResource(string resourcePath)
		{
			var data = ResourceLoader.LoadEmbeddedResource(resourcePath);

			return Encoding.ASCII.GetString(data);
		}

		public static string[] ReadResourceInLines(string resourcePath)
		{
			var data = ResourceLoader.LoadEmbeddedResource(resourcePath);
			// Trailing whitespace is trimmed first and empty pieces are dropped, but a \r stays on
			// every line except the last: "a\r\nb\r\n" gives "a\r" and "b".
			return Encoding.ASCII.GetString(data).TrimEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
