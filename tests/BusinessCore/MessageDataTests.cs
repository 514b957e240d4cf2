/*
 * Checks that Concurrent<int>.TryUpdate reports whether the stored value actually changed. Also
 * checks that AlarmEvent.Clone copies every nested part, so edits made to the clone leave the
 * original untouched.
 */
using System;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using Xunit;

namespace TELTATRA.Tests.BusinessCore
{
    public class MessageDataTests
    {
        [Fact]
        public void Concurrent_TryUpdate_IsFalseWhenTheValueWouldNotChange()
        {
            var value = new Concurrent<int>(1);

            // 1 becomes 2, which is a change, so the result is true. The identity update keeps 2
            // and returns false.
            Assert.True(value.TryUpdate(v => v + 1));
            Assert.False(value.TryUpdate(v => v));
            Assert.Equal(2, value.Value);
        }

        [Fact]
        public void AlarmEvent_Clone_CopiesEveryPartDeeply()
        {
            var original = new AlarmEvent { AlarmLifetimeId = "42" };
            original.Alarm.Area = "North";
            original.Condition.Description = "High";
            original.Vtq.Value = "7";
            original.State.IsActive = true;
            original.Changes.ChangeValue = true;
            original.Labels.Add(new LabelInfo { Id = Guid.NewGuid() });

            // Every part of the clone is changed below, including a label's Id before the list is
            // cleared, so any shared reference would show up in the original.
            var clone = (AlarmEvent)original.Clone();
            clone.Alarm.Area = "";
            clone.Condition.Description = "Low";
            clone.Vtq.Value = "8";
            clone.State.IsActive = false;
            clone.Changes.ChangeValue = false;
            clone.Labels[0].Id = Guid.Empty;
            clone.Labels.Clear();

            // The clone carries AlarmLifetimeId through to its UniqueAlarmId.
            Assert.Equal("42", clone.UniqueAlarmId.AlarmLifetimeId);
            Assert.Equal("North", original.Alarm.Area);
            Assert.Equal("High", original.Condition.Description);
            Assert.Equal("7", original.Vtq.Value);
            Assert.True(original.State.IsActive);
            Assert.True(original.Changes.ChangeValue);
            Assert.NotEqual(Guid.Empty, Assert.Single(original.Labels).Id);
        }
    }
}
