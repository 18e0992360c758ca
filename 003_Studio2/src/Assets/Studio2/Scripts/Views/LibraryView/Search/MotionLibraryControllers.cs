/*
 * Keeps the search bar's query text and turns a submit in the input field into an
 * onSearchRequested event that carries the query and a clear-filters flag. SetQuery and
 * SetSearchBarText both store the query and notify views through RaiseOnValueChanged. Only
 * SetSearchBarText also writes the input field, and it uses SetTextWithoutNotify so the field
 * raises no change events.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.LibraryView.Search
{
    public class MotionLibrarySearchBarUiController : SerializedPropertyBase
    {
        public event EventHandler<SearchBarEventArgs> onSearchRequested;
        
        private string searchQuery = "";
        public bool IsSearching { get; private set; }
        /// <summary>
        /// The clear button is hidden while IsSearching is set and whenever the query is blank or
        /// whitespace.
        /// </summary>
        public bool ShowClearTextButton => !IsSearching && !string.IsNullOrWhiteSpace(searchQuery);
        
        [SerializeField] private TMP_InputField inputField;

        /// <summary>
        /// Stays as set until SetForceClearFilters is called again; each request copies whatever
        /// value it has at that moment.
        /// </summary>
        private bool forceClearFilters;

        protected override void Awake()
        {
            base.Awake();
            // The submitted text is ignored and the stored searchQuery is used instead, so typed
            // text counts only after SetQuery has stored it.
            inputField.onSubmit.AddListener((_) => RequestSearch());
        }

        private void OnDestroy()
        {
            inputField.onSubmit.RemoveAllListeners();
        }

        public void ResetSearchText(bool invokeSearch = false)
        {
            SetSearchBarText("");
            if (invokeSearch)
            {
                RequestSearch();
            }
        }
        
        public void SetForceClearFilters(bool forceClearFilters)
        {
            this.forceClearFilters = forceClearFilters;
        }

        public void SetSearchBarText(string textToSet)
        {
            IsSearching = false;
            searchQuery = textToSet;
            inputField.SetTextWithoutNotify(textToSet);
            RaiseOnValueChanged();
        }
        
        public void SetQuery(string searchQuery)
        {
            this.searchQuery = searchQuery;
            RaiseOnValueChanged();
        }

        public void RequestSearch()
        {
            IsSearching = false;
            onSearchRequested?.Invoke(this, new SearchBarEventArgs(searchQuery, forceClearFilters));
            RaiseOnValueChanged();
        }
    }

    public class SearchBarEventArgs
    {
        public string searchQuery;
        public bool forceClearFilters;

        /// <summary>
        /// The single-argument form never asks for filters to be cleared.
        /// </summary>
        public SearchBarEventArgs(string searchQuery)
        {
            this.searchQuery = searchQuery;
            forceClearFilters = false;
        }
        
        public SearchBarEventArgs(string searchQuery, bool forceClearFilters)
        {
            this.searchQuery = searchQuery;
            this.forceClearFilters = forceClearFilters;
        }
    }
}
