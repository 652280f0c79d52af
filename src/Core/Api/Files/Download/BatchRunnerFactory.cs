/*
 * Returns a fresh DefaultBatchRunner, which runs at most three tasks at once.
 */
using JetBrains.Annotations;

namespace Core.Api.Files.Download
{
    public static class BatchRunnerFactory
    {
        public static IBatchRunner Create()
        {
            return new DefaultBatchRunner();
        }
    }
}
