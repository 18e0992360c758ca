/*
 * Shows publisher organizations as tiles in a viewport-limited list. InitializePublishers fills
 * the publishers event list from the motion library manager. Awake has already bound that list as
 * the data source, so the instancer creates a tile for each entry. Each tile's creation is
 * announced through onPublisherTileCreated, and a selected tile is re-raised as
 * onPublisherTileSelected carrying its organization.
 */
using System;
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using JalvorixSession;
using GarmeDor.models;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI;

namespace Studio2.Scripts.Views.LibraryView.DashboardView
{
	public class LibraryPublishersManager : EntryGenericInstancer<PublisherTileEntry>
	{
		private readonly EventList<RmpOrganization> publishers = new EventList<RmpOrganization>();
		private LimitActiveChildrenInViewport limitActiveChildren;
		public event EventHandler<PublisherTileEntry> onPublisherTileCreated;
		public event EventHandler<RmpOrganization> onPublisherTileSelected;

		[StudioInject(StudioInjectionKey.IMotionLibraryManager)]
		private MotionLibraryManager motionLibraryManager;

		protected override void Awake()
		{
			base.Awake();
			// The viewport limiter needs a rule that caps instanced elements; any other filter
			// rule throws before the data source is bound.
			if (FilterRule is not IMaxInstancedElementsRule maxInstancedElements)
			{
				throw new InvalidOperationException($"Filter rule is {FilterRule.GetType().Name}, expected {typeof(IMaxInstancedElementsRule)}");
			}

			limitActiveChildren = new LimitActiveChildrenInViewport(gameObject, prefabSource, container, maxInstancedElements);
			limitActiveChildren.onMaxVisibleChildrenChanged += LimitActiveChildren_onMaxVisibleChildrenChanged;

			SetDataSource(publishers);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (limitActiveChildren != null)
			{
				limitActiveChildren.onMaxVisibleChildrenChanged -= LimitActiveChildren_onMaxVisibleChildrenChanged;
				limitActiveChildren.Dispose();
			}
		}

		/// <summary>
		/// Listeners of onPublisherTileCreated receive the tile before its selection handler is
		/// attached.
		/// </summary>
		protected override void OnEntryToBeCreated(PublisherTileEntry entry)
		{
			base.OnEntryToBeCreated(entry);
			onPublisherTileCreated?.Invoke(this, entry);
			entry.onSelected += EntryOnSelected;
		}

		protected override void OnEntryToBeDestroyed(PublisherTileEntry entry)
		{
			base.OnEntryToBeDestroyed(entry);
			entry.onSelected -= EntryOnSelected;
		}

		/// <summary>
		/// Re-filters the publisher list when the viewport limit changes.
		/// </summary>
		private void LimitActiveChildren_onMaxVisibleChildrenChanged(object sender, int e)
		{
			FilterDataSource();
		}

		private void EntryOnSelected(object sender, PublisherTileEntry entry)
		{
			onPublisherTileSelected?.Invoke(this, entry.value);
		}

		public void InitializePublishers()
		{
			// Adds only when the list is empty, so repeated calls do not duplicate tiles; an empty
			// organization result leaves it open to a later retry.
			if (publishers.Count > 0)
			{
				return;
			}
			publishers.AddRange(motionLibraryManager.GetOrganizations());
		}
	}
}
