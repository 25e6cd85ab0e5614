// Stand-in for the host's viewer interaction service (Maps.Plugins.Data.Services.Annotations): requests answered by the host or a test instead of a user.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Data.Services.Annotations
{
    /// <summary>
    ///     The stand-in viewer interaction: each request (stage point, area, line, free-hand line) is answered by an
    ///     Answer... call of the host or a test. An answer given before the request is queued for the next request;
    ///     a request with no queued answer stays pending until answered, cancelled (CancelPendingRequests) or ended by
    ///     RequestResetToDefaultControl, which answers it as cancelled. A stage point that is not cancelled also raises
    ///     StagePointSelectionComplete (before the request's task completes). Everything runs synchronously.
    /// </summary>
    public class InMemoryViewerInteractionService : IViewerInteractionService
    {
        private readonly Reply<ViewerStagePositionEventArgs> stagePoints =
            new Reply<ViewerStagePositionEventArgs>(() => ViewerStagePositionEventArgs.CanceledSelection);

        private readonly Reply<AreaSelectionDetails> areaSelections =
            new Reply<AreaSelectionDetails>(() => AreaSelectionDetails.CanceledSelection);

        private readonly Reply<LineSelectionDetails> lineSelections =
            new Reply<LineSelectionDetails>(() => LineSelectionDetails.CanceledSelection);

        private readonly Reply<FreeHandLineDetails> freeHandLines =
            new Reply<FreeHandLineDetails>(() => FreeHandLineDetails.CanceledSelection);

        public event EventHandler<ViewerStagePositionEventArgs> StagePointSelectionComplete;

        /// <summary>How often the viewer was set back to its default control.</summary>
        public int ResetToDefaultControlCount { get; private set; }

        /// <summary>Whether a request waits for its answer.</summary>
        public bool HasPendingRequest
        {
            get { return stagePoints.IsPending || areaSelections.IsPending || lineSelections.IsPending || freeHandLines.IsPending; }
        }

        public Task<ViewerStagePositionEventArgs> RequestStagePoint(StagePointGraphic graphic)
        {
            return stagePoints.Request(OnStagePointAnswered);
        }

        public Task<AreaSelectionDetails> RequestImageFromAreaSelection(int maxImageSize)
        {
            return areaSelections.Request(null);
        }

        public Task<AreaSelectionDetails> RequestRegionFromViewer()
        {
            return areaSelections.Request(null);
        }

        public Task<LineSelectionDetails> RequestLineSelect()
        {
            return lineSelections.Request(null);
        }

        public Task<FreeHandLineDetails> RequestFreeHandCoordinateLine()
        {
            return freeHandLines.Request(null);
        }

        public void RequestResetToDefaultControl()
        {
            ResetToDefaultControlCount++;
            CancelPendingRequests();
        }

        /// <summary>Answers the pending (or the next) stage point request.</summary>
        public void AnswerStagePoint(ViewerStagePositionEventArgs answer)
        {
            stagePoints.Answer(answer, OnStagePointAnswered);
        }

        /// <summary>Answers the pending (or the next) line request.</summary>
        public void AnswerLineSelection(LineSelectionDetails answer)
        {
            lineSelections.Answer(answer, null);
        }

        /// <summary>Answers the pending (or the next) free-hand line request.</summary>
        public void AnswerFreeHandLine(FreeHandLineDetails answer)
        {
            freeHandLines.Answer(answer, null);
        }

        /// <summary>Answers every pending request as cancelled (queued answers stay).</summary>
        public void CancelPendingRequests()
        {
            stagePoints.CancelPending();
            areaSelections.CancelPending();
            lineSelections.CancelPending();
            freeHandLines.CancelPending();
        }

        private void OnStagePointAnswered(ViewerStagePositionEventArgs answer)
        {
            if (!answer.Canceled)
            {
                StagePointSelectionComplete?.Invoke(this, answer);
            }
        }

        private sealed class Reply<T>
        {
            private readonly Queue<T> queued = new Queue<T>();
            private readonly Func<T> canceled;
            private TaskCompletionSource<T> pending;

            public Reply(Func<T> canceled)
            {
                this.canceled = canceled;
            }

            public bool IsPending
            {
                get { return pending != null; }
            }

            public Task<T> Request(Action<T> onAnswered)
            {
                // a new request replaces one still waiting: the old one ends as cancelled
                CancelPending();

                if (queued.Count > 0)
                {
                    var answer = queued.Dequeue();
                    onAnswered?.Invoke(answer);
                    return Task.FromResult(answer);
                }

                pending = new TaskCompletionSource<T>();
                return pending.Task;
            }

            public void Answer(T answer, Action<T> onAnswered)
            {
                if (pending == null)
                {
                    queued.Enqueue(answer);
                    return;
                }

                var source = pending;
                pending = null;
                onAnswered?.Invoke(answer);
                source.SetResult(answer);
            }

            public void CancelPending()
            {
                if (pending == null)
                {
                    return;
                }

                var source = pending;
                pending = null;
                source.SetResult(canceled());
            }
        }
    }
}
