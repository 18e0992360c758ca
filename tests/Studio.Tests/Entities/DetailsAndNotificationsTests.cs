/*
 * Checks that a component can be edited through its exposed property and method lists, and that
 * notifications are routed to a test notifier. The fake notifier records what it is shown and
 * drops what is removed, so the second test can see a notification arrive and then leave both the
 * notifier and the system's list.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Components.LiveInput;
using Entities.ExposedDetails;
using Entities.ExposedDetails.Methods;
using Entities.Helper;
using Entities.Persistence;
using Entities.Persistence.Notifications;
using Xunit;

namespace Studio.Tests.EntityModel
{
    public class DetailsAndNotificationsTests
    {
        private class Notifier : INotifier
        {
            public readonly List<INotification> shown = new();
            public void Show(INotification n) => shown.Add(n);
            public void Remove(INotification n) => shown.Remove(n);
        }

        [Fact]
        public void The_details_panel_edits_a_component_through_its_exposed_details()
        {
            var world = new World();
            var coil = new Entity("Coil").AddComponent<CoilProComponent>();
            world.AddEntityAsRoot(coil.entity);
            var changes = new List<string>();
            // Collects changed property names. Across the registration and the edit, exactly one
            // name ends up recorded.
            world.OnComponentPropertyValueChanged += (_, e) => changes.Add(e.PropertyName);
            world.RegisterComponentPropertyValueChange(coil, nameof(CoilProComponent.ResidualVolumeDrawType));
            var details = ExposedPropertyFactory.GetProperties(coil, world).exposedDetails;

            var drawType = (ExposedLeaf)details.Single(d => d.name == nameof(CoilProComponent.ResidualVolumeDrawType));
            // Enum properties are set by passing the value's name as a string.
            drawType.SetValue("Slice");
            coil.AddResidualSample(System.Numerics.Vector3.One, 1f);
            // The method is found by its display name. It empties the residual sample added just
            // before.
            ExposedMethodFactory.GetMethods(coil).Single(m => m.name == "Reset Residual Volume").Invoke();

            Assert.Equal(ExposedPropertyType.Enum, drawType.propertyType);
            Assert.Equal("Residual Volume Draw Type", drawType.GetFriendlyName());
            Assert.Equal(VolumeDrawType.Slice, coil.ResidualVolumeDrawType);
            Assert.Equal(new[] { nameof(CoilProComponent.ResidualVolumeDrawType) }, changes);
            Assert.Empty(coil.ResidualSamples);
        }

        [Fact]
        public void A_notification_goes_to_the_program_notifier_until_removed()
        {
            var notifier = new Notifier();
            // The notifier is static, so this replaces the program-wide one.
            NotificationSystem.notifier = notifier;

            // Logged as WARNING and read back as Warning, so the type is mapped. The final true
            // makes the notification persistent.
            var n = NotificationSystem.Log("Coil Pro re-initialized", NotificationType.WARNING, "OK", null, true);

            Assert.Equal(NotificationType.Warning, n.Type);
            Assert.True(n.IsPersistent);
            Assert.Contains(n, notifier.shown);
            NotificationSystem.RemoveNotification(n);
            Assert.DoesNotContain(n, notifier.shown);
            Assert.DoesNotContain(n, NotificationSystem.notifications);
        }
    }
}
