/*
 * Per-call timer and once-only finish flag shared between aspect handlers.
 */
namespace TelleRen.Aspects
{
    using System.Diagnostics;

    public class QualityExecutionTag
    {
        public Stopwatch Timer { get; set; }

        public bool FinishActioned { get; set; }
    }
}
