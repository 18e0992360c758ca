/*
 * Holds the GraphQL documents a client sends to buy and download motion assets: organizations,
 * motion assets, team carts, checkout orders, item entitlements and team balance top-ups. Queries
 * and Mutations are fixed strings that declare their inputs as GraphQL variables, so a caller
 * supplies the values separately in the request's variables object under the declared names.
 * Subscriptions instead build their text on each call and splice the team id into the document.
 * Several selection sets repeat the same field lists; the cart shape, for example, appears in the
 * cart query and in each cart mutation. A change to one of these response shapes therefore has to
 * be made in every copy to keep responses uniform.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.schemas
{
    /// <summary>
    /// Groups the operation text into Queries, Mutations and Subscriptions. The class holds no
    /// instance state and is visible only inside its assembly, though its nested classes are
    /// public.
    /// </summary>
    internal class MotionLibrarySchema
    {
        /// <summary>
        /// Selection for an organization record. ListOrganizations and GetOrganization write out
        /// the same eleven fields inline.
        /// </summary>
        private const string organizationFields = @"
                        id
                        name
                        website
                        email
                        locations
                        imdb
                        verified
                        services
                        short_description
                        preferred_partner
                        short_name";

        /// <summary>
        /// Selection for one motion asset. It includes the nested organization (id and name only)
        /// and price_category with its USD price. GetMotionAssets and each cart item_lines block
        /// inline this same list.
        /// </summary>
        private const string motionAssetFields = @"
                        id
                        basic_motions
                        categories
                        sub_categories
                        emotions
                        terrains
                        title
                        original_title
                        description
                        organization{
                            id
                            name
                        }
                        duration_seconds
                        frame_count
                        fps
                        is_looping
                        loop_frame_start
                        loop_frame_end
                        start_frame
                        end_frame
                        price_category{
                            id
                            price_usd
                        }
                        updated_at
                        actor_gender";

        /// <summary>
        /// Cart shape: owner, cart and order ids, timestamps, an active flag, and item_lines. The
        /// item_lines hold full motion-asset records, so cart items arrive with the same fields
        /// GetMotionAssets returns.
        /// </summary>
        private const string cartFields = @"
                        user_id
                        cart_id
                        order_id
                        created_at
                        item_lines {
                            id
                            basic_motions
                            categories
                            sub_categories
                            emotions
                            terrains
                            title
                            original_title
                            description
                            organization{
                                id
                                name
                            }
                            duration_seconds
                            frame_count
                            fps
                            is_looping
                            loop_frame_start
                            loop_frame_end
                            start_frame
                            end_frame
                            price_category{
                                id
                                price_usd
                            }
                            updated_at
                            actor_gender
                        }
                        updated_at
                        active";

        /// <summary>
        /// Order shape used by CheckoutV2 and OnCheckoutTeamCart. Unlike the cart, its item_lines
        /// carry only ids, so item details have to be fetched separately, for example through
        /// GetMotionAssets with those ids.
        /// </summary>
        private const string orderFields = @"
                        user_id
                        team_id
                        order_id
                        invoice_no
                        created_at
                        updated_at
                        status
                        item_lines {
                          id
                        }";

        /// <summary>
        /// Entitlement shape: a team and item pair tied to a user, an order_id, timestamps and a
        /// status. ListTeamItemEntitlements inlines the same fields.
        /// </summary>
        private const string itemEntitlementFields = @"
                        user_id
                        team_id
                        item_id
                        order_id
                        created_at
                        updated_at
                        status";

        /// <summary>
        /// Top-up result: the top_up record (team, payment intent, amount, status, creation time)
        /// plus client_secret and new_balance_usd. OnTeamBalanceTopUp inlines the same selection.
        /// </summary>
        private const string teamBalancetopUpFields = @"
            top_up {
                team_id
                payment_intent
                amount_usd
                status
                created_at
            }
            client_secret
            new_balance_usd
        ";

        /// <summary>
        /// Read operations. Every document except ListOrganizations declares typed variables, and a
        /// ! suffix marks a variable that has to be supplied and non-null.
        /// </summary>
        public static class Queries
        {
            /// <summary>
            /// Takes no arguments, so it can be sent with an empty or absent variables object.
            /// </summary>
            public static readonly string ListOrganizations = @"query{
                listOrganizations{
                        id
                        name
                        website
                        email
                        locations
                        imdb
                        verified
                        services
                        short_description
                        preferred_partner
                        short_name}}";

            /// <summary>
            /// $ids is typed [ID]!, so the list itself has to be present, though GraphQL allows its
            /// entries to be null. For example, variables with ids set to two identifiers request
            /// two assets in one call.
            /// </summary>
            public static readonly string GetMotionAssets = @"query($ids: [ID]!){
                getMotionAssets(ids: $ids){
                        id
                        basic_motions
                        categories
                        sub_categories
                        emotions
                        terrains
                        title
                        original_title
                        description
                        organization{
                            id
                            name
                        }
                        duration_seconds
                        frame_count
                        fps
                        is_looping
                        loop_frame_start
                        loop_frame_end
                        start_frame
                        end_frame
                        price_category{
                            id
                            price_usd
                        }
                        updated_at
                        actor_gender}}";

            /// <summary>
            /// No selection set follows the field, which GraphQL allows only for scalar or enum
            /// results. The response therefore holds a single value under downloadFreeMotionAsset
            /// rather than an object.
            /// </summary>
            public static readonly string DownloadFreeMotionAsset = @"query($id: ID!){
              downloadFreeMotionAsset(id: $id)}";

            /// <summary>
            /// Requires $team_id and returns the entitlement records in the entitlement shape.
            /// </summary>
            public static readonly string ListTeamItemEntitlements = @"query($team_id: ID!){
              listTeamItemEntitlements(team_id: $team_id){
                        user_id
                        team_id
                        item_id
                        order_id
                        created_at
                        updated_at
                        status}}";

            /// <summary>
            /// Also a leaf field with no selection set, so the balance comes back as a bare value.
            /// </summary>
            public static readonly string GetTeamAccountBalance = @"query($team_id: ID!){
              getTeamAccountBalance(team_id: $team_id)}";

            /// <summary>
            /// Only team_id is passed here. The cart_id that the cart mutations require is
            /// available from this response or from CreateTeamCart.
            /// </summary>
            public static readonly string GetUserTeamCart = @"query($team_id: ID!){
              getUserTeamCart(team_id: $team_id){
                        user_id
                        cart_id
                        order_id
                        created_at
                        item_lines {
                            id
                            basic_motions
                            categories
                            sub_categories
                            emotions
                            terrains
                            title
                            original_title
                            description
                            organization{
                                id
                                name
                            }
                            duration_seconds
                            frame_count
                            fps
                            is_looping
                            loop_frame_start
                            loop_frame_end
                            start_frame
                            end_frame
                            price_category{
                                id
                                price_usd
                            }
                            updated_at
                            actor_gender
                        }
                        updated_at
                        active}}";

            /// <summary>
            /// Single-organization lookup by $id, with the same fields as ListOrganizations.
            /// </summary>
            public static readonly string GetOrganization = @"query($id: ID!){
              getOrganization(id: $id){
                        id
                        name
                        website
                        email
                        locations
                        imdb
                        verified
                        services
                        short_description
                        preferred_partner
                        short_name}}";

            /// <summary>
            /// Requires both the team and the asset id. Like DownloadFreeMotionAsset, it yields a
            /// leaf value instead of an object.
            /// </summary>
            public static readonly string DownloadTeamMotionAsset = @"query($team_id: ID!, $id: ID!){
              downloadTeamMotionAsset(team_id: $team_id, id: $id)}";
        }

        /// <summary>
        /// Write operations. All of them except CheckoutV2 return the full cart shape, so each of
        /// those responses matches a GetUserTeamCart result field for field.
        /// </summary>
        public static class Mutations
        {
            /// <summary>
            /// Keyed only by $cart_id and selects the cart shape.
            /// </summary>
            public static readonly string DeleteCart = @"mutation($cart_id: ID!){
                deleteCart(cart_id: $cart_id){
                        user_id
                        cart_id
                        order_id
                        created_at
                        item_lines {
                            id
                            basic_motions
                            categories
                            sub_categories
                            emotions
                            terrains
                            title
                            original_title
                            description
                            organization{
                                id
                                name
                            }
                            duration_seconds
                            frame_count
                            fps
                            is_looping
                            loop_frame_start
                            loop_frame_end
                            start_frame
                            end_frame
                            price_category{
                                id
                                price_usd
                            }
                            updated_at
                            actor_gender
                        }
                        updated_at
                        active}}";

            /// <summary>
            /// Same variable and result shape as DeleteCart; only the root field differs, so take
            /// care not to swap the two when editing.
            /// </summary>
            public static readonly string EmptyCart = @"mutation($cart_id: ID!){
                emptyCart(cart_id: $cart_id){
                        user_id
                        cart_id
                        order_id
                        created_at
                        item_lines {
                            id
                            basic_motions
                            categories
                            sub_categories
                            emotions
                            terrains
                            title
                            original_title
                            description
                            organization{
                                id
                                name
                            }
                            duration_seconds
                            frame_count
                            fps
                            is_looping
                            loop_frame_start
                            loop_frame_end
                            start_frame
                            end_frame
                            price_category{
                                id
                                price_usd
                            }
                            updated_at
                            actor_gender
                        }
                        updated_at
                        active}}";

            /// <summary>
            /// Requires all three ids, with $product_id naming the item to add.
            /// </summary>
            public static readonly string AddTeamCartItem = @"mutation($cart_id: ID!, $product_id: ID!, $team_id: ID!){
                addTeamCartItem(cart_id: $cart_id, product_id: $product_id, team_id: $team_id){
                        user_id
                        cart_id
                        order_id
                        created_at
                        item_lines {
                            id
                            basic_motions
                            categories
                            sub_categories
                            emotions
                            terrains
                            title
                            original_title
                            description
                            organization{
                                id
                                name
                            }
                            duration_seconds
                            frame_count
                            fps
                            is_looping
                            loop_frame_start
                            loop_frame_end
                            start_frame
                            end_frame
                            price_category{
                                id
                                price_usd
                            }
                            updated_at
                            actor_gender
                        }
                        updated_at
                        active}}";

            /// <summary>
            /// Takes cart and product ids but, unlike AddTeamCartItem, no team id.
            /// </summary>
            public static readonly string RemoveCartItem = @"mutation($cart_id: ID!, $product_id: ID!){
                removeCartItem(cart_id: $cart_id, product_id: $product_id){
                        user_id
                        cart_id
                        order_id
                        created_at
                        item_lines {
                            id
                            basic_motions
                            categories
                            sub_categories
                            emotions
                            terrains
                            title
                            original_title
                            description
                            organization{
                                id
                                name
                            }
                            duration_seconds
                            frame_count
                            fps
                            is_looping
                            loop_frame_start
                            loop_frame_end
                            start_frame
                            end_frame
                            price_category{
                                id
                                price_usd
                            }
                            updated_at
                            actor_gender
                        }
                        updated_at
                        active}}";

            /// <summary>
            /// Takes a single CheckoutInput object whose fields are set by the server schema. It
            /// returns the order shape, with item ids only, rather than a cart.
            /// </summary>
            public static readonly string CheckoutV2 = @"mutation($input: CheckoutInput!){
                checkoutV2(input: $input){
                        user_id
                        team_id
                        order_id
                        invoice_no
                        created_at
                        updated_at
                        status
                        item_lines {
                          id
                        }}}";

            /// <summary>
            /// Takes only $team_id. Its response carries the cart_id that DeleteCart, EmptyCart,
            /// AddTeamCartItem and RemoveCartItem require.
            /// </summary>
            public static readonly string CreateTeamCart = @"mutation($team_id: ID!){
                createTeamCart(team_id: $team_id){
                        user_id
                        cart_id
                        order_id
                        created_at
                        item_lines {
                            id
                            basic_motions
                            categories
                            sub_categories
                            emotions
                            terrains
                            title
                            original_title
                            description
                            organization{
                                id
                                name
                            }
                            duration_seconds
                            frame_count
                            fps
                            is_looping
                            loop_frame_start
                            loop_frame_end
                            start_frame
                            end_frame
                            price_category{
                                id
                                price_usd
                            }
                            updated_at
                            actor_gender
                        }
                        updated_at
                        active}}";
        }

        /// <summary>
        /// Builds subscription text per call. The team id is concatenated into the document as a
        /// quoted string literal instead of being passed as a variable, so each team yields
        /// different text.
        /// </summary>
        public static class Subscriptions
        {

            /// <summary>
            /// Returns a team-keyed subscription on onCheckoutTeamCart, selecting the order shape
            /// used by CheckoutV2.
            /// </summary>
            public static string OnCheckoutTeamCart(TeamId teamId)
            {
                // Concatenation inserts teamId's string form as is between the quotes. For a team
                // whose id reads t1, the text begins subscription { onCheckoutTeamCart(team_id:
                // "t1"){ and the trailing braces close the selection and the subscription.
                return "subscription { onCheckoutTeamCart(team_id: \"" + teamId + "\"){ " +
                    @"
                        user_id
                        team_id
                        order_id
                        invoice_no
                        created_at
                        updated_at
                        status
                        item_lines {
                          id
                        } }} ";
            }

            /// <summary>
            /// Team-keyed subscription whose root field is onTopUpTeamAccount; the method name
            /// differs from the field name.
            /// </summary>
            public static string OnTeamBalanceTopUp(TeamId teamId)
            {
                // For an id reading t1 this yields onTopUpTeamAccount(team_id: "t1"){ followed by
                // the top-up selection. The final two braces close the field and the subscription
                // block.
                return "subscription { onTopUpTeamAccount(team_id: \"" + teamId + "\"){ " +
                    @"
            top_up {
                team_id
                payment_intent
                amount_usd
                status
                created_at
            }
            client_secret
            new_balance_usd
         }} ";

            }

        }

    }
}
