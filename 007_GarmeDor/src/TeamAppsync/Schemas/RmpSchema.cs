/*
 * Holds GraphQL documents for team membership and licensing, per-user device access, sign-in
 * request tokens, incident and maintenance notices, and event tracking. Queries and Mutations are
 * fixed strings whose arguments travel as GraphQL variables. Subscriptions are built per call and
 * splice user, device or request ids straight into the text. The private constants wrap each
 * response shape in braces, while the operation strings repeat those selections inline, so a
 * change to a shape has to be applied to each copy.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.schemas
{
    /// <summary>
    /// Static holder of operation text grouped into Queries, Mutations and Subscriptions. It keeps
    /// no state.
    /// </summary>
    internal class RmpSchema
    {
        /// <summary>
        /// Device-access shape: a user and team pair, a device_limit, and the devices list with
        /// names and invocation times. InvokeDeviceAccess, RevokeDeviceAccess, ListUserDevices and
        /// OnChangedDeviceAccess all select these fields.
        /// </summary>
        private const string USER_DEVICES_FIELDS = @"{
                        user_id
                        team_id
                        device_limit
                        devices {
                            device_id
                            device_name
                            time_invoked
                        }
                    }";

        /// <summary>
        /// Revoke-request shape (user, team, device, time), selected by RevokeDeviceRequest and
        /// OnRevokeDeviceRequest. GraphQL treats the tab characters inside it as whitespace.
        /// </summary>
        private const string REVOKE_DEVICE_REQUEST_FIELDS = @"{
                        user_id
	                    team_id
	                    device_id
	                    time
                    }";

        /// <summary>
        /// Team record with its role lists (billing admins, owners, members, creators, viewers) and
        /// a deleted flag, but no license data.
        /// </summary>
        private const string TEAM_FIELDS = @"{
                        type
                        name
                        team_id
                        rmp_billing_admins
                        rmp_owners
                        rmp_members
                        rmp_creators
                        rmp_viewers
                        deleted
                        description
                        created_at
                        created_by
                    }";

        /// <summary>
        /// Team record extended with is_last_selected and a license. The license's entitlements
        /// block lists feature flags and numeric limits. ListMyTeamsWithLicenses inlines the same
        /// selection.
        /// </summary>
        private const string TEAM_WITH_LICENSE_AND_ENTITLEMENT_FIELDS = @"{
                        type
                        name
                        team_id
                        rmp_billing_admins
                        rmp_owners
                        rmp_members
                        rmp_creators
                        rmp_viewers
                        is_last_selected
                        deleted
                        description
                        created_at
                        created_by
                        license {
                            team_id
                            role
                            plan
                            trial_sub_id
                            expires_at
                            entitlements {
                               plan
                               access_command_api_advanced_commands
                               access_export_file_formats
                               access_export_advanced_options
                               access_export_skeleton_preset_overrides
                               export_options_presets_limit
                               face_filters_presets_limit
                               access_face_capture
                               access_import_character
                               access_livestreaming
                               access_recording_trigger_messages
                               access_elevation_tracking
                               live_streaming_fps
                               access_retargeting
                               actor_presets_limit
                               creator_seats_limit
                               offline_days
                               skip_asset_sync
                            }
                        }
                    }";

        /// <summary>
        /// Member-list selection used by GetTeamDetails: for each user, the id, email, role and
        /// names.
        /// </summary>
        private const string TEAM_USER_FIELDS = @"{
                        users {
                          user_id
                          email
                          role
                          given_name
                          family_name
                        }
                    }";

        /// <summary>
        /// Token shape returned by CreateRequestToken and pushed by OnTokenChange. It carries
        /// access, refresh and id tokens together with the user's identity fields.
        /// </summary>
        private const string REQUEST_TOKEN_FIELDS = @"{
            request_id
            access_token
            refresh_token
            id_token
            client_id
            created_at
            last_modified
            username
            email
            given_name
            family_name
        }";

        /// <summary>
        /// Incident notice shape with severity, state and a time window, shared by ListIncidents
        /// and OnIncidentEvents.
        /// </summary>
        private const string INCIDENT_FIELDS = @"{
            created_at
            id
            last_modified
            message
            severity
            state
            time_end
            time_start
            title
        }";

        /// <summary>
        /// Maintenance notice shape. It differs from the incident shape by carrying notify_at
        /// instead of severity and state.
        /// </summary>
        private const string MAINTENANCE_FIELDS = @"{
            created_at
            id
            last_modified
            message
            notify_at
            time_end
            time_start
            title
        }";

        /// <summary>
        /// Outcome of StartS2TrialSubscriptions: a result value and an error_message.
        /// </summary>
        private const string FC_TRIAL_SUBSCRIPTION_FIELDS = @"{
            result
            error_message
        }";

        /// <summary>
        /// Read operations. A variable marked with ! has to be supplied and non-null.
        /// </summary>
        public static class Queries
        {
            /// <summary>
            /// The license fields selected here (fc_seat, livestream_available, creator_limit,
            /// offline_duration_days, character_import_available) are a different set from the
            /// entitlements block in ListMyTeamsWithLicenses.
            /// </summary>
            public static readonly string GetTeamLicense = @"query($team_id: ID!) {
                        getTeamLicense(team_id: $team_id) {
                            team_id
                            role
                            plan
                            trial_sub_id
                            expires_at
                            fc_seat
                            livestream_available
                            creator_limit
                            offline_duration_days
                            character_import_available  
                        }}";
            /// <summary>
            /// Named operation without variables; it returns a list of teams in the
            /// license-and-entitlement shape.
            /// </summary>
            public static readonly string ListMyTeamsWithLicenses = @"query ListMyTeamsWithLicenses {
                    listMyTeamsWithLicenses {
                        type
                        name
                        team_id
                        rmp_billing_admins
                        rmp_owners
                        rmp_members
                        rmp_creators
                        rmp_viewers
                        is_last_selected
                        deleted
                        description
                        created_at
                        created_by
                        license {
                            team_id
                            role
                            plan
                            trial_sub_id
                            expires_at
                            entitlements {
                               plan
                               access_command_api_advanced_commands
                               access_export_file_formats
                               access_export_advanced_options
                               access_export_skeleton_preset_overrides
                               export_options_presets_limit
                               face_filters_presets_limit
                               access_face_capture
                               access_import_character
                               access_livestreaming
                               access_recording_trigger_messages
                               access_elevation_tracking
                               live_streaming_fps
                               access_retargeting
                               actor_presets_limit
                               creator_seats_limit
                               offline_days
                               skip_asset_sync
                            }
                        }
                    }}";
            /// <summary>
            /// Selects only the users block of the team, not its name or role lists.
            /// </summary>
            public static readonly string GetTeamDetails = @"query($team_id: ID!) {
                    getTeamDetails(team_id: $team_id) {
                        users {
                          user_id
                          email
                          role
                          given_name
                          family_name
                        }
                    }}";

            /// <summary>
            /// Here $team_id is typed ID without !, so the variable may be omitted or null. In the
            /// device mutations it is required.
            /// </summary>
            public static readonly string ListUserDevices = @"query ListUserDevices($team_id: ID) {
                    listUserDevices(team_id: $team_id){
                        user_id
                        team_id
                        device_limit
                        devices {
                            device_id
                            device_name
                            time_invoked
                        }
                    }}";
            /// <summary>
            /// No variables and no selection set, so the result is a scalar, an enum or a list of
            /// them.
            /// </summary>
            public static readonly string GetUsedTrials = @"query {getUsedTrials}";

            /// <summary>
            /// Team-scoped counterpart of GetUsedTrials; it also returns a leaf result.
            /// </summary>
            public static readonly string GetUsedTeamTrials = @"query($team_id: ID!) {
                    getUsedTeamTrials(team_id: $team_id)}";

            /// <summary>
            /// Named query with no variables, selecting the incident fields.
            /// </summary>
            public static readonly string ListIncidents = @"query ListIncidents {
                    listIncidents {
            created_at
            id
            last_modified
            message
            severity
            state
            time_end
            time_start
            title
        }}";

            /// <summary>
            /// Named query with no variables, selecting the maintenance fields.
            /// </summary>
            public static readonly string ListMaintenances = @"query ListMaintenances {
                    listMaintenances {
            created_at
            id
            last_modified
            message
            notify_at
            time_end
            time_start
            title
        }}";

        }

        /// <summary>
        /// Write operations. Each one declares its variables in the operation header.
        /// </summary>
        public static class Mutations
        {
            /// <summary>
            /// All three variables are required. GraphQL treats the line breaks between variables
            /// and between arguments like commas. The result is the device-access shape.
            /// </summary>
            public static readonly string InvokeDeviceAccess = @"mutation InvokeDeviceAccess(
                    $team_id: ID!
                    $device_id: ID!
                    $device_name: String!) {
                    invokeDeviceAccess(
                        team_id: $team_id
                        device_id: $device_id
                        device_name: $device_name
                        ) {
                        user_id
                        team_id
                        device_limit
                        devices {
                            device_id
                            device_name
                            time_invoked
                        }
                    }}";
            /// <summary>
            /// Same variables as InvokeDeviceAccess without $device_name, returning the
            /// device-access shape.
            /// </summary>
            public static readonly string RevokeDeviceAccess = @"mutation RevokeDeviceAccess(
                    $team_id: ID!
                    $device_id: ID!) {
                    revokeDeviceAccess(
                        team_id: $team_id
                        device_id: $device_id
                        ) {
                        user_id
                        team_id
                        device_limit
                        devices {
                            device_id
                            device_name
                            time_invoked
                        }
                    }}";

            /// <summary>
            /// Takes the same ids as RevokeDeviceAccess but returns a revoke-request record instead
            /// of the device list.
            /// </summary>
            public static readonly string RevokeDeviceRequest = @"mutation RevokeDeviceRequest(
                    $team_id: ID!
                    $device_id: ID!) {
                    revokeDeviceRequest(
                        team_id: $team_id
                        device_id: $device_id
                        ) {
                        user_id
	                    team_id
	                    device_id
	                    time
                    }}";

            /// <summary>
            /// Takes a single EventInput object and returns a leaf result. The input's fields are
            /// defined by the server schema.
            /// </summary>
            public static readonly string TrackEvents = @"mutation($input: EventInput!){
                        trackEvents(input: $input)}";
            /// <summary>
            /// Same pattern as TrackEvents, but with a MixpanelInput object.
            /// </summary>
            public static string TrackInMixpanel = @"mutation($input: MixpanelInput!){
                        trackInMixpanel(input: $input)}";

            /// <summary>
            /// Requires $client_id and returns the token shape. OnTokenChange is keyed by a request
            /// id, the same request_id this response carries.
            /// </summary>
            public static readonly string CreateRequestToken = @"mutation CreateRequestToken($client_id: ID!){
                                                        createRequestToken(client_id: $client_id){
            request_id
            access_token
            refresh_token
            id_token
            client_id
            created_at
            last_modified
            username
            email
            given_name
            family_name
        }}";
            /// <summary>
            /// Takes $team_id and returns the result and error_message pair.
            /// </summary>
            public static readonly string StartS2TrialSubscriptions = @"mutation StartS2TrialSubscriptions($team_id: ID!){
                                                                startS2TrialSubscriptions(team_id: $team_id){
            result
            error_message
        }}";
        }

        /// <summary>
        /// Built per call, with ids concatenated into the text as quoted string literals rather
        /// than passed as variables.
        /// </summary>
        public static class Subscriptions
        {
            /// <summary>
            /// User-keyed subscription on onChangedDeviceAccess, selecting the device-access shape.
            /// </summary>
            public static string OnChangedDeviceAccess(UserId userId)
            {
                // For a userId whose string form is u1, the text starts subscription {
                // onChangedDeviceAccess(user_id: "u1") {, with the value inserted as is.
                return "subscription { onChangedDeviceAccess(user_id: \"" + userId + "\") {" +
                    @"
                        user_id
                        team_id
                        device_limit
                        devices {
                            device_id
                            device_name
                            time_invoked
                        }
                    } } ";

            }

            /// <summary>
            /// Keyed by both user and device. deviceId is a plain string, while the user id uses
            /// the UserId type.
            /// </summary>
            public static string OnRevokeDeviceRequest(UserId userId, string deviceId)
            {
                // Only a space separates the two arguments, which GraphQL accepts because commas
                // are optional. With u1 and d1 this yields (user_id: "u1" device_id: "d1").
                return "subscription { onRevokeDeviceRequest(user_id: \"" + userId + "\" device_id: \"" + deviceId + "\") {" +
                    @"
                        user_id
	                    team_id
	                    device_id
	                    time
                    } } ";

            }


            /// <summary>
            /// Subscription for one request's token updates, keyed by the request id string.
            /// </summary>
            public static string OnTokenChange(string requestId)
            {
                // Wraps requestId in quotes and selects the token shape.
                return "subscription { onTokenChange(request_id: \"" + requestId + "\") {" +
                    @"
            request_id
            access_token
            refresh_token
            id_token
            client_id
            created_at
            last_modified
            username
            email
            given_name
            family_name
        } } ";

            }

            /// <summary>
            /// Takes no arguments, so it returns identical text on every call.
            /// </summary>
            public static string OnIncidentEvents()
            {
                // The leading string opens the subscription and the field. The verbatim part
                // supplies the incident fields, and the closing braces end both.
                return "subscription { onIncidentEvents {" +
                    @"
            created_at
            id
            last_modified
            message
            severity
            state
            time_end
            time_start
            title
        } } ";
            }

            /// <summary>
            /// Argument-free like OnIncidentEvents, but selecting the maintenance fields.
            /// </summary>
            public static string OnMaintenanceEvents()
            {
                // The selection matches ListMaintenances, so pushed and listed maintenance records
                // share one shape.
                return "subscription { onMaintenanceEvents {" +
                    @"
            created_at
            id
            last_modified
            message
            notify_at
            time_end
            time_start
            title
        } } ";

            }

        }

    }
}
