/*
 * Base models for synced assets that carry shared metadata and notify listeners when they change.
 * RmpAssetBase holds the common fields and the two events. RmpSceneAssetBase ties an asset to a
 * project and scene and uses asset_id as its ID. RmpAssetBase<T> adds UpdateFrom, which copies
 * shared fields from a newer instance, lets the subclass copy its own fields through
 * UpdateFromImpl, and then raises onAssetUpdated.
 */
using System;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;
using GarmeDorUtil;

namespace GarmeDor.models
{
	public abstract class RmpAssetBase
	{
		public abstract string ID
		{
			get;
			set;
		}

		/// <summary>
		/// This is only supposed to be invoked by <see cref="UpdateFrom" />.
		/// </summary>
		public event EventHandler onAssetUpdated;

		/// <summary>
		/// This is only supposed to be invoked by <see cref="UpdateFrom" />.
		/// </summary>
		public event EventHandler onAssetDeleted;

		public string       name { get; set; }
		public UserId       created_by     { get; set; }
		[JsonConverter(typeof(TimestampConverter))]
		public long         last_modified  { get; set; }
		[JsonProperty("is_deleted")]
		public bool         is_deleted     { get; protected set; }
		[JsonConverter(typeof(TimestampConverter))]
		public long         created_at     { get; set; }
		[JsonProperty("team_id")]
		public TeamId       team_id        { get; set; }
		public string       operation      { get; set; }
		public long localSyncTimestamp { get; set; }
		
		/// <summary>
		/// Raises onAssetDeleted only when the flag actually flips. Passing false for a live asset,
		/// or true for one already deleted, returns early with no event.
		/// </summary>
		public void SetDeleted(bool isDeleted)
		{
			if (isDeleted == is_deleted)
			{
				return;
			}
			is_deleted = isDeleted;
			onAssetDeleted?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Not thread-safe!
		/// </summary>
		protected void RaiseOnAssetUpdated()
		{
			onAssetUpdated?.Invoke(this, EventArgs.Empty);
		}

		[JsonProperty("org_created_at")]
		[JsonConverter(typeof(TimestampConverter))]
		public long? OriginalCreatedAt { get; set; }
		
		[JsonProperty("source_type")]
		public SourceType SourceType { get; set; }
		
		[JsonConverter(typeof(TimestampConverter))]
		[JsonProperty("expired_at")]
		public long? ExpiredAt { get; set; }
	}
	
	public abstract class RmpSceneAssetBase : RmpAssetBase
	{
		public ProjectId project_id { get; set; }
		public SceneId   scene_id   { get; set; }
		public AssetId   asset_id   { get; set; }

		public override string ID
		{
			get { return asset_id.Value; }
			set { asset_id = AssetId.FromString(value); }
		}
	}
	
	public abstract class RmpAssetBase<T> : RmpAssetBase, IUpdateableAsset<T>
		where T : RmpAssetBase
	{
		protected abstract void UpdateFromImpl(T value);

		/// <summary>
		/// Order matters here. SetDeleted runs before UpdateFromImpl, so deletion handlers still
		/// see the old subclass fields. onAssetUpdated fires last, after every field is copied.
		/// operation, OriginalCreatedAt, SourceType and ExpiredAt are not copied at this level.
		/// </summary>
		public void UpdateFrom(T value)
		{
			name = value.name;
			last_modified = value.last_modified;
			created_by = value.created_by;
			created_at = value.created_at;
			team_id = value.team_id;
			localSyncTimestamp = value.localSyncTimestamp;
			SetDeleted(value.is_deleted);
			UpdateFromImpl(value);
			RaiseOnAssetUpdated();
		}
	}
}
