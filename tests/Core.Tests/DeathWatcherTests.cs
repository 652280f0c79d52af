using Core.Pulse.Wrap;
using Pulse.CDM;
using Xunit;

namespace Core.Tests
{
    // The patient dies from the engine's death event, or after more than five simulated minutes
    // of no user action or of zero heart and respiration rates (not in learning mode).
    public class DeathWatcherTests
    {
        [Fact]
        public void EngineDeathEventKillsOnceUntilResetEvenWhileLearning()
        {
            var watcher = new DeathWatcher();
            var deaths = 0;
            watcher.Died += () => deaths++;
            watcher.Reset(learning: true);

            // The engine hands its event handler each change of an event.
            watcher.HandleEvent(new SEEventChange(eEvent.Tachypnea, true, 1));
            Assert.Equal(0, deaths);
            watcher.HandleEvent(new SEEventChange(eEvent.StateDeath, true, 2));
            watcher.HandleEvent(new SEEventChange(eEvent.StateDeath, true, 3));
            Assert.Equal(1, deaths);

            watcher.Reset(learning: false);
            watcher.HandleEvent(new SEEventChange(eEvent.StateDeath, true, 4));
            Assert.Equal(2, deaths);
        }

        [Fact]
        public void IdleAndZeroVitalTimersCountSimulatedTime()
        {
            var deaths = 0;
            var watcher = new DeathWatcher();
            watcher.Died += () => deaths++;

            watcher.Reset(learning: false);
            watcher.Update(200, 80, 14);
            watcher.UserAction();
            watcher.Update(450, 80, 14);
            Assert.Equal(0, deaths);
            watcher.Update(520, 80, 14);
            Assert.Equal(1, deaths);

            // Actions keep the patient from idling but not from flat vitals.
            watcher.Reset(learning: false);
            for (var t = 60; t <= 300; t += 60)
            {
                watcher.UserAction();
                watcher.Update(t, 0, 0);
            }
            Assert.Equal(1, deaths);
            watcher.UserAction();
            watcher.Update(360, 0, 0);
            Assert.Equal(2, deaths);

            watcher.Reset(learning: true);
            watcher.Update(1000, 0, 0);
            Assert.Equal(2, deaths);
        }
    }
}
