/*
 * Each help topic is a numbered member whose Description attribute holds the web address to open
 * for it, so turning a member into a link means reading that attribute from the member's field by
 * reflection. Most addresses are full help center articles or sections, some are short redirect
 * links, and a few point outside the help center. Values run from 0 to 42 with one gap and one
 * alias, so code that walks the values or converts numbers back to members must allow for a
 * duplicate and a missing number.
 */
using System.ComponentModel;

namespace Assets.Studio2.Scripts.UI
{
    [UnityEngine.SerializeField]
    public enum HelpArticles
    {
        /// <summary>
        /// Zero member; its address is the help center home, the same one that None and
        /// HELP_CENTER_HOME carry.
        /// </summary>
        [Description("https://support.vendor.example/hc/en-us")]
        NONE = 0,
        /// <summary>
        /// Alias of NONE with value zero; converting 0 back to a name may give either spelling, but
        /// both carry the same Description, so the link found is the same.
        /// </summary>
        [Description("https://support.vendor.example/hc/en-us")]
        None = NONE,

        [Description(
            "https://support.vendor.example/hc/en-us/articles/4410479064849-Some-or-all-of-the-sensors-on-the-Smartsuit-Pro-do-not-work")]
        DEVICE_DIAGNOSTICS_BAD_SENSOR_DATA = 1,

        [Description(
            "https://support.vendor.example/hc/en-us/articles/5142116069393-Setting-up-Smartsuit-Pro-in-Studio")]
        GETTING_STARTED_SMARTSUITPRO = 2,

        [Description(
            "https://support.vendor.example/hc/en-us/articles/4410409192849-Getting-Started-Smartsuit-Pro-Stand-alone-Glove-Ready-edition")]
        GETTING_STARTED_SMARTSUITPRO_GLOVEREADY = 3,

        [Description("https://support.vendor.example/hc/en-us/articles/16556553247121-Setting-up-your-Smartgloves-in-Studio")]
        GETTING_STARTED_SMARTGLOVES = 4,

        [Description("https://support.vendor.example/hc/en-us/articles/4418023603345-Getting-Started-Studio")]
        GETTING_STARTED_STUDIO = 5,

        [Description("https://support.vendor.example/hc/en-us/articles/5307921088785-Setting-up-Face-Capture-in-Studio")]
        GETTING_STARTED_FACE_CAPTURE = 6,

        [Description("https://support.vendor.example/hc/en-us/articles/4410470815761-Most-common-WiFi-Error-Codes")]
        WIFI_ERROR_CODES = 7,

        [Description(
            "https://support.vendor.example/hc/en-us/articles/4410470876689-Smartsuit-Pro-is-not-appearing-in-Studio-General")]
        WIFI_NOT_APPEARING_GENERAL = 8,

        /// <summary>
        /// No member has value 9, so casting 9 to this enum gives an unnamed value whose field has
        /// no Description to read.
        /// </summary>
        [Description(
            "https://support.vendor.example/hc/en-us/articles/4410479099665-Wifi-settings-fail-to-apply-to-Smartsuit-Pro")]
        WIFI_SETTINGS_APPLY_FAILED = 10,

        /// <summary>
        /// One of several members whose link is a short redirect address instead of a full article
        /// path; where it ends up depends on the redirect, not on this code.
        /// </summary>
        [Description("https://go.vendor.example/3soYeM1")] YOUTUBE_CLEANUP_FILTERS_ESSENTIALS = 11,

        [Description("https://support.vendor.example/hc/en-us/sections/4410470810897-WiFi")]
        WIFI_SECTION = 12,

        [Description("https://go.vendor.example/3eDvsnC")]
        CALIBRATION_GUIDE = 13,

        [Description("https://go.vendor.example/3q3tArH")]
        ACTOR_PROFILE_SETUP = 14,

        [Description("https://go.vendor.example/3zLrdgh")]
        GOLEM_TUTORIAL = 15,
        
        /// <summary>
        /// Article links from here on often give only the numeric article id, without title text
        /// after it.
        /// </summary>
        [Description("https://support.vendor.example/hc/en-us/articles/14475668480529")]
        IMPORT_CHARACTER_GUIDE = 16,

        [Description("https://support.vendor.example/hc/en-us/articles/14843726304657")]
        RETARGETING_GUIDE = 17,

        [Description("https://support.vendor.example/hc/en-us/articles/9738087323025-Studio-Command-API")]
        COMMAND_API_DOCUMENTATION = 18,

        [Description("https://support.vendor.example/hc/en-us/articles/9277424859153")]
        USER_ROLES_FAQ = 19,
        
        /// <summary>
        /// Links to a help center section listing several articles, not to a single article.
        /// </summary>
        [Description("https://support.vendor.example/hc/en-us/sections/4418110890385")]
        FIRMWARE_RELEASE_NOTES_SMARTGLOVES = 20,
        
        [Description("https://support.vendor.example/hc/en-us/sections/4414316919057")]
        FIRMWARE_RELEASE_NOTES_SMARTSUIT = 21,
        
        /// <summary>
        /// Has its own value, 22, but the same address as NONE and None.
        /// </summary>
        [Description("https://support.vendor.example/hc/en-us")]
        HELP_CENTER_HOME = 22,
        
        [Description("https://go.vendor.example/report_a_bug")]
        HELP_CENTER_NEW_REQUEST = 23,
        
        [Description("https://go.vendor.example/3HIl9bj")]
        VIDEO_TUTORIAL = 24,
        
        [Description("https://go.vendor.example/community_discord")]
        DISCORD = 25,
        
        
        /// <summary>
        /// Address outside the help center domain, like the pricing link further down.
        /// </summary>
        [Description("https://portal.productboard.com/vendor-example/3-ideas-roadmap/tabs/6-ideas")]
        PRODUCTBOARD = 26,

        [Description("https://support.vendor.example/hc/en-us/articles/14897573141009")]
        OFFLINE_MODE_INFO = 27,
        
        [Description("https://support.vendor.example/hc/en-us/sections/4418128527633-Studio-Guides")]
        JALVORIX_STUDIO_GUIDES = 28,
        
        [Description("https://support.vendor.example/hc/en-us/articles/14905272191505")]
        UDP_TRIGGER_MESSAGES_DOCUMENTATION = 29,
        
        [Description("http://go.vendor.example/3sDmeyN")]
        VIRTUAL_PRODUCTION_SETUP_GUIDES = 30,

        [Description("https://go.vendor.example/coil")] COIL_PRO_SETUP_GUIDE = 31,

        [Description("https://support.vendor.example/hc/en-us/articles/28256523383569-Smartsuit-Pro-II-Sensor-checker")]
        DEVICE_IN_BOOTLOADER_GUIDE = 32,
        
        [Description("https://support.vendor.example/hc/en-us/sections/21416327437201-Device-Firmware-Release-Notes")]
        FIRMWARE_RELEASE_NOTES_COIL_PRO = 33,

        [Description("https://go.vendor.example/41Nrk9i")] COIL_PRO_CALIBRATION_GUIDE = 34,

        [Description("https://go.vendor.example/49B6fkx")] COIL_PRO_TROUBLESHOOTING = 35,
        
        [Description("https://support.vendor.example/hc/en-us/categories/4410420388113-Studio-Live-Plugins")]
        LIVESTREAMING_PLUGIN_GUIDES = 36,

        [Description("https://go.vendor.example/41Re2sv")] COIL_PRO_GETTING_STARTED_VIDEO = 37,

        [Description("https://go.vendor.example/48HDjaH")] COIL_PRO_CAPTURE_SPACE = 38,

        [Description("https://go.vendor.example/49KSmjU")] COIL_PRO_HELP_SECTION = 39,
        
        /// <summary>
        /// Points at a section of the product web page rather than at a help article.
        /// </summary>
        [Description("https://www.vendor.example/products/studio#plans-prices")]
        PLANS_AND_PRICING = 40,
        
        [Description("https://support.vendor.example/hc/en-us/sections/4414320656401-Release-Notes")]
        STUDIO_RELEASE_NOTES = 41,
        
        /// <summary>
        /// Shares the article number used by WIFI_NOT_APPEARING_GENERAL; only the title part of the
        /// address differs, and that part holds percent-encoded characters.
        /// </summary>
        [Description("https://support.vendor.example/hc/en-us/articles/4410470876689-Smartsuit-Pro-%CE%99%CE%99-is-not-appearing-in-Studio")]
        WIFI_TROUBLESHOOTING_GUIDE = 42
    }
}
