namespace Core.Abcde
{
    public partial class AbcdeSignals
    {
        public partial class SetPatientEyeNarrowSignal
        {
            public partial class Config
            {
                /// <summary>The eye choices that Config's OneOf takes: the left eye, the right eye or both.</summary>
                public readonly struct Left
                {
                }

                public readonly struct Right
                {
                }

                public readonly struct Both
                {
                }
            }
        }
    }
}
