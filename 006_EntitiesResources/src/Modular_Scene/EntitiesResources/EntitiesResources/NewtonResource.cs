/*
 * Gives access to a character's embedded world, mesh and material resources in two styles.
 * GetResourceBytes maps a Newton enum value to a path, loads it once and keeps it in a dictionary.
 * GetResourceBytesDirect does the same mapping without caching. The four named getters keep their
 * own static fields, separate from the dictionary, so loading the world through both routes reads
 * it twice and holds two arrays.
 */
using System;
using System.Collections.Generic;

namespace EntitiesResources
{
	public class NewtonResource
	{
		/// <summary>
		/// Every member here has a case in both switches; only a value cast from an integer outside
		/// the enum reaches the default branch.
		/// </summary>
		public enum Newton
		{
			World,
			ClassicMesh,
			HeadMesh,
			LeftHandMesh,
			RightHandMesh,
			HeadlessMesh,
			HeadFacelessMesh
		}

		private const string NEWTON_WORLD_RESOURCE_PATH = "Resources.Newton.entities";
		private const string NEWTON_MESH_RESOURCE_PATH = "Resources.NewtonMesh.entities";
		private const string NEWTON_HEAD_MESH_RESOURCE_PATH = "Resources.NewtonHeadMesh.entities";
		private const string NEWTON_MATERIAL_RESOURCE_PATH = "Resources.NewtonMaterials.entities";
		private const string NEWTON_HEADLESS_MESH_RESOURCE_PATH = "Resources.NewtonHeadlessMesh.entities";
		private const string NEWTON_HEADLESSBUST_MESH_RESOURCE_PATH = "Resources.NewtonHeadlessBustMesh.entities";
		private const string NEWTON_HEADFACELESS_MESH_RESOURCE_PATH = "Resources.NewtonHeadFacelessMesh.entities";
		private const string NEWTON_LEFTHAND_MESH_RESOURCE_PATH = "Resources.NewtonLeftHandMesh.entities";
		private const string NEWTON_RIGHTHAND_MESH_RESOURCE_PATH = "Resources.NewtonRightHandMesh.entities";


		private static byte[] cachedNewtonWorldBytes;
		private static byte[] cachedNewtonMeshBytes;
		private static byte[] cachedNewtonMaterialBytes;
		private static byte[] cachedNewtonHeadBytes;

		/// <summary>
		/// Keyed by enum value. An entry is added only after a non-null load, so a missing resource
		/// is never cached and throws each time it is requested.
		/// </summary>
		private static Dictionary<Newton, byte[]> cachedBytes = new Dictionary<Newton, byte[]>();

		/// <summary>
		/// Returns the cached array for the value, loading it on first use. For example, the first
		/// call with HeadMesh reads Resources.NewtonHeadMesh.entities and stores it under HeadMesh;
		/// every later HeadMesh call returns that same array.
		/// </summary>
		public static byte[] GetResourceBytes(Newton resource)
		{
			if (!cachedBytes.ContainsKey(resource))
			{
				byte[] bytes;

				switch (resource)
				{
					case Newton.World:
						bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_WORLD_RESOURCE_PATH);
						break;
					case Newton.ClassicMesh:
						bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_MESH_RESOURCE_PATH);
						break;
					case Newton.HeadMesh:
						bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_HEAD_MESH_RESOURCE_PATH);
						break;
					case Newton.LeftHandMesh:
						bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_LEFTHAND_MESH_RESOURCE_PATH);
						break;
					case Newton.RightHandMesh:
						bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_RIGHTHAND_MESH_RESOURCE_PATH);
						break;
					case Newton.HeadlessMesh:
						bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_HEADLESS_MESH_RESOURCE_PATH);
						break;
					case Newton.HeadFacelessMesh:
						bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_HEADFACELESS_MESH_RESOURCE_PATH);
						break;
					default:
						throw new Exception("Resource not supported " + resource.ToString());
				}

				// A null here means ResourceLoader found no embedded stream for the path. Throwing
				// keeps null out of the dictionary, so the next call tries again.
				if (bytes == null)
				{
					throw new Exception("Resource data not found " + resource.ToString());
				}

				cachedBytes.Add(resource, bytes);
			}

			return cachedBytes[resource];
		}

		/// <summary>
		/// Loads afresh on every call, so each caller gets a newly allocated array. Unlike
		/// GetResourceBytes, it passes a missing resource back as null rather than throwing.
		/// </summary>
		public static byte[] GetResourceBytesDirect(Newton resource)
		{
			byte[] bytes;
			switch (resource)
			{
				case Newton.World:
					bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_WORLD_RESOURCE_PATH);
					break;
				case Newton.ClassicMesh:
					bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_MESH_RESOURCE_PATH);
					break;
				case Newton.HeadMesh:
					bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_HEAD_MESH_RESOURCE_PATH);
					break;
				case Newton.LeftHandMesh:
					bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_LEFTHAND_MESH_RESOURCE_PATH);
					break;
				case Newton.RightHandMesh:
					bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_RIGHTHAND_MESH_RESOURCE_PATH);
					break;
				case Newton.HeadlessMesh:
					bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_HEADLESS_MESH_RESOURCE_PATH);
					break;
				case Newton.HeadFacelessMesh:
					bytes = ResourceLoader.LoadEmbeddedResource(NEWTON_HEADFACELESS_MESH_RESOURCE_PATH);
					break;
				default:
					throw new Exception("Resource not supported " + resource.ToString());
			}

			return bytes;
		}

		public static byte[] GetNewtonWorld()
		{
			if (cachedNewtonWorldBytes == null)
			{
				cachedNewtonWorldBytes = ResourceLoader.LoadEmbeddedResource(NEWTON_WORLD_RESOURCE_PATH);
			}

			return cachedNewtonWorldBytes;
		}

		public static byte[] GetNewtonMeshEntity()
		{
			if (cachedNewtonMeshBytes == null)
			{
				cachedNewtonMeshBytes = ResourceLoader.LoadEmbeddedResource(NEWTON_MESH_RESOURCE_PATH);
			}

			return cachedNewtonMeshBytes;
		}

		public static byte[] GetNewtonHeadMeshEntity()
		{
			if (cachedNewtonHeadBytes == null)
			{
				cachedNewtonHeadBytes = ResourceLoader.LoadEmbeddedResource(NEWTON_HEAD_MESH_RESOURCE_PATH);
			}

			return cachedNewtonHeadBytes;
		}

		/// <summary>
		/// Materials are reachable only through this getter; the Newton enum has no member for
		/// them.
		/// </summary>
		public static byte[] GetNewtonMaterials()
		{
			if (cachedNewtonMaterialBytes == null)
			{
				cachedNewtonMaterialBytes = ResourceLoader.LoadEmbeddedResource(NEWTON_MATERIAL_RESOURCE_PATH);
			}

			return cachedNewtonMaterialBytes;
		}
	}
}
