using System.Collections.Generic;

namespace Core.Livepalp
{
    /// <summary>
    /// The pad's built-in scenarios. Tenderness has one entry per organ, in the controller's
    /// TendernessOrgan order; 1 is not tender, 2 tender. Entry 0 is the healthy abdomen, then one scenario per organ with
    /// that organ tender. No motor is raised (empty motor list).
    /// </summary>
    public static class LivePalpScenarioSelector
    {
        public sealed class Scenario
        {
            public readonly string Name;
            public readonly int[] Motors;
            public readonly int[] Tenderness;

            public Scenario(string name, int[] motors, int[] tenderness)
            {
                Name = name;
                Motors = motors;
                Tenderness = tenderness;
            }
        }

        private static readonly string[] Organs = LivePalpController.TendernessOrgan;

        public static readonly IReadOnlyList<Scenario> All = Build();

        private static List<Scenario> Build()
        {
            var list = new List<Scenario> { new Scenario("Norm", new int[0], Tenderness(-1)) };
            for (var i = 0; i < Organs.Length; i++)
            {
                list.Add(new Scenario(Organs[i], new int[0], Tenderness(i)));
            }

            return list;
        }

        private static int[] Tenderness(int tenderOrgan)
        {
            var values = new int[Organs.Length];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = i == tenderOrgan ? 2 : 1;
            }

            return values;
        }
    }
}
