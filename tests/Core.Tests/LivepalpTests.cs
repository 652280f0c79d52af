using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using Core.Livepalp;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Core.Tests
{
    // The palpation pad: its connection, and the heat map: the controller's mode picks how a cell's
    // pressure excess is coloured, and the cell map tells which organ zone a pad cell lies over.
    [Collection(PlayerLoop.Name)]
    public class LivepalpTests
    {
        private static readonly Color Resting = new Color(0f, 1f, 0f, 1f);

        private static Color Cell(LivePalpController controller, float peak, bool hasZone) =>
            controller.Processor.GetCellColor(0f, peak, false, false, controller.PainThreshold, 100f, Resting, LivePalpPalette.DarkBg, hasZone);

        // Learning colours only peaks from the pain threshold up, on the gradient from its start;
        // the exam shows nothing at all.
        [Fact]
        public void LearningHeatsPeaksFromThePainThresholdAndExamHidesEverything()
        {
            var controller = new GameObject("LivePalp").AddComponent<LivePalpController>();
            controller.SetMode(LivePalpController.Mode.Learning);

            Assert.Equal(Color.white, Cell(controller, controller.PainThreshold, true));
            Assert.Equal(Color.blue, Cell(controller, controller.PainThreshold + 40, false));
            Assert.Equal(Resting, Cell(controller, controller.PainThreshold - 1, true));
            Assert.Equal(LivePalpPalette.DarkBg, Cell(controller, controller.PainThreshold - 1, false));
            Assert.True(controller.Processor.ShouldShowCross(true, false));
            Assert.True(controller.Processor.SavesPeakExcess);

            controller.SetMode(LivePalpController.Mode.Exam);

            Assert.Equal(Color.clear, Cell(controller, controller.PainThreshold + 40, true));
            Assert.False(controller.Processor.ShouldShowCross(true, true));
            Assert.False(controller.Processor.SavesPeakExcess);
            Assert.False(controller.Processor.SavesPainFlash);
        }

        // A pad on this machine: it answers the motor command with 60 frames at rest, then one frame
        // pressing a liver cell.
        private sealed class Pad : WebSocketBehavior
        {
            private readonly ConcurrentQueue<string> _received;

            public Pad(ConcurrentQueue<string> received) => _received = received;

            private static string Frame(int[] values) => "{\"type\":\"matrix\",\"data\":[" + string.Join(",", values) + "]}";

            protected override void OnMessage(MessageEventArgs e)
            {
                _received.Enqueue(e.Data);
                var rest = Enumerable.Repeat(10, LivePalpController.GridCells).ToArray();
                for (var i = 0; i < 60; i++) Send(Frame(rest));
                var liverCell = Enumerable.Range(0, LivePalpController.GridCells)
                    .First(cell => LivePalpController.GetZone(cell) == "Liver" && LivePalpController.SRemap[cell] >= 0);
                rest[LivePalpController.SRemap[liverCell]] = 400;
                Send(Frame(rest));
            }
        }

        // The pad's address comes from the settings. Once connected the controller sends its scenario's
        // motors, calibrates on the frames at rest and reads the press: the liver, tender in that
        // scenario, hurts.
        [Fact]
        public void ConnectsToThePadSendsItsMotorsAndReadsAPalpation()
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Directory.CreateTempSubdirectory("livepalp-").FullName);
            var port = Processes.FreePort();
            var received = new ConcurrentQueue<string>();
            var server = new WebSocketServer(IPAddress.Loopback, port);
            server.AddWebSocketService("/", () => new Pad(received));
            server.Start();
            PlayerPrefs.SetString("LIVEPALP_URI", $"ws://127.0.0.1:{port}/");
            var controller = new GameObject("LivePalp").AddComponent<LivePalpController>();
            PlayerLoopRunner.RunFrame();
            var connected = false;
            var palpated = false;
            string pain = null;
            controller.OnPalpationPerformed += () => palpated = true;
            controller.OnPain += zone => pain = zone;
            try
            {
                controller.Connect(() => connected = true);

                Assert.True(PlayerLoop.RunUntil(() => palpated));
                Assert.True(connected);
                Assert.Equal(new[] { "{\"type\":\"motors\",\"data\":[" + string.Join(",", LivePalpScenarioSelector.All[2].Motors) + "]}" }, received.ToArray());
                Assert.Equal(390f, controller.ZonePressure["Liver"]);
                Assert.Equal("H", pain);
            }
            finally
            {
                UnityEngine.Object.Destroy(controller.gameObject);
                PlayerLoopRunner.RunFrame();
                server.Stop();
            }
        }

        // A cell listed under two zones belongs to the first; cells off the pad have none.
        [Fact]
        public void SharedCellsBelongToTheFirstListedZone()
        {
            Assert.Equal("Gallbladder", LivePalpController.GetZone(41));
            Assert.Equal("UrinaryBladder", LivePalpController.GetZone(232));
            Assert.Equal("Liver", LivePalpController.GetZone(3));
            Assert.Null(LivePalpController.GetZone(0));
            Assert.Null(LivePalpController.GetZone(LivePalpController.GridCells));
            Assert.Null(LivePalpController.GetZone(-1));
        }
    }
}
