/*
 * Binds one live streaming connection (IP, port, data format, included flag) to a list entry and
 * defines the serializable item that holds it. Each setter changes the shared item in place and
 * then raises the value-changed notification so the view refreshes. The format dropdown is filled
 * from the enum's descriptions only when it is asked to open. A chosen description is parsed back
 * into the enum. A delete request is passed upward as an event that carries the item, for the
 * owning list to act on.
 */
using System.Linq;
using System;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Entities.Abstractions.Generics;
using Entities.Extensions;
using Studio.LiveStreamFrames.Structs;
using UnityEngine;
using static Studio2.Scripts.Utilities.UiUtilities;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView
{
    public class LiveStreamingConnectionEntry : DataViewEntryWithProperty<LiveStreamingConnectionItem>
    {
        public event EventHandler<LiveStreamingConnectionItem> onDeleteEntry;
        [SerializeField]
        private GenericDropdownField dataFormatDropdownField;
        /// <summary>
        /// The entry is labelled by its IP string, so two rows with the same IP show the same name.
        /// </summary>
        protected override string ViewName => value.ip;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            dataFormatDropdownField.onDropdownOpenRequest += DataFormatDropdownField_onDropdownOpenRequest;
            dataFormatDropdownField.onDropdownOptionSelected += DataFormatDropdownField_onDropdownOptionSelected;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            dataFormatDropdownField.onDropdownOpenRequest -= DataFormatDropdownField_onDropdownOpenRequest;
            dataFormatDropdownField.onDropdownOptionSelected -= DataFormatDropdownField_onDropdownOptionSelected;
        }

        private void DataFormatDropdownField_onDropdownOptionSelected(object sender, GenericDropdownOption e)
        {
            // The option name must match an enum description exactly; any other text throws
            // InvalidCastException and leaves the stored format unchanged.
            if (!e.Name.TryGetEnumFromDescription(out LiveStreamingDataFormat format))
            {
                throw new InvalidCastException($"Could not cast {e.Name} to {nameof(LiveStreamingDataFormat)}");
            }
            value.dataFormat = format;
            RaiseOnValueChanged();
        }

        private void DataFormatDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            // Rebuilt on every open request, with the current format's description passed as the
            // selected option.
            dataFormatDropdownField.InitializeDropdown(_dataFormatDataSource, value.dataFormat.GetDescription(), "");
        }

        private readonly EventList<GenericDropdownOption> _dataFormatDataSource = new(GetDropdownOptions<LiveStreamingDataFormat>().Distinct()); // one option per format, not per spelling

        public string Ip => value.ip;
        public string Port => value.port.ToString();
        public string DataFormat => value.dataFormat.GetDescription();
        /// <summary>
        /// Readable text for the format; a format missing from this switch throws
        /// NotImplementedException whenever the property is read.
        /// </summary>
        public string DataFormatDescription => value.dataFormat switch
        {
            LiveStreamingDataFormat.RJSON_3_0_LZ4 => "Jalvorix JSON v3.0 with LZ4 compression",
            LiveStreamingDataFormat.RJSON_3_0 => "Jalvorix JSON v3.0",
            LiveStreamingDataFormat.VMC_PROTOCOL => "VMC Protocol",
            LiveStreamingDataFormat.VRC_PROTOCOL => "VRChat Protocol",
            LiveStreamingDataFormat.RJSON_4_0_LZ4 => "Jalvorix JSON v4.0 with LZ4 compression",
            LiveStreamingDataFormat.RJSON_4_0 => "Jalvorix JSON v4.0",
            _ => throw new NotImplementedException(value.dataFormat.ToString())
        };
        public bool IsIncluded => value.isIncluded;
        public bool IsCustomItem => value.isCustomItem;

        public void SetIp(string ip)
        {
            value.ip = ip;
            RaiseOnValueChanged();
        }

        public void SetPort(string port)
        {
            // int.Parse throws on text such as "abc" or on a number too large for an int, so the
            // port stays as it was and no change is raised.
            value.port = int.Parse(port);
            RaiseOnValueChanged();
        }

        public void ToggleIsIncluded()
        {
            SetIsIncluded(!value.isIncluded);
        }

        public void SetIsIncluded(bool isIncluded)
        {
            value.isIncluded = isIncluded;
            RaiseOnValueChanged();
        }

        public void SetIsCustomItem(bool isCustomItem)
        {
            // Set by the connections manager as each entry is created, from the manager's current
            // flag.
            value.isCustomItem = isCustomItem;
        }

        public void DeleteConnectionEntry()
        {
            // Sends the item rather than the entry, so a listener can find it and remove it from
            // its list.
            onDeleteEntry?.Invoke(this, value);
        }
    }

    [Serializable]
    public class LiveStreamingConnectionItem
    {
        /// <summary>
        /// A null IP becomes the loopback address string, so the item always holds a parseable
        /// default.
        /// </summary>
        public LiveStreamingConnectionItem(string ip = null, int port = 14043, LiveStreamingDataFormat dataFormat = LiveStreamingDataFormat.RJSON_3_0_LZ4)
        {
            this.ip = ip ?? System.Net.IPAddress.Loopback.ToString();
            this.port = port;
            this.dataFormat = dataFormat;
        }

        public static LiveStreamingConnectionItem CreateDefaultItemFor(LiveStreamingTarget target)
        {
            LiveStreamingConnectionItem item = new(null, 14043, LiveStreamingDataFormat.RJSON_3_0_LZ4);
            // Example: RJSON_4 gives RJSON_4_0_LZ4, while UNITY keeps RJSON_3_0_LZ4; port and IP
            // keep their defaults either way.
            if (target is LiveStreamingTarget.RJSON_4 or LiveStreamingTarget.RJSON_4_BinaryCodec_Only)
            {
                item.dataFormat = LiveStreamingDataFormat.RJSON_4_0_LZ4;
            }
            return item;
        }

        /// <summary>
        /// Only items with this flag set produce endpoints when streaming starts and count as
        /// connections for the owning target.
        /// </summary>
        public bool isIncluded;
        public bool isCustomItem;
        public string ip;
        public int port;
        public LiveStreamingDataFormat dataFormat;
    }
}
