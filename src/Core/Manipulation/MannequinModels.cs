/*
 * Serializable data shapes for mannequin results: a set of Brayden cycles, each holding
 * compressions and breaths that carry only a description string. Both cycle lists start empty
 * rather than null.
 */
using System.Collections.Generic;

namespace Core.Manipulation
{
    [System.Serializable]
    public class BraydenCyclesDto
    {
        public List<BraydenCycleDto> braydenCycles = new();
    }

    [System.Serializable]
    public class BraydenCycleDto
    {
        public List<CompressionModelDto> compressions = new();
        public List<BreathModelDto> breaths = new();
    }

    [System.Serializable]
    public class CompressionModelDto
    {
        public string description;

        public CompressionModelDto(string description)
        {
            this.description = description;
        }
    }

    [System.Serializable]
    public class BreathModelDto
    {
        public string description;

        public BreathModelDto(string description)
        {
            this.description = description;
        }
    }
}
