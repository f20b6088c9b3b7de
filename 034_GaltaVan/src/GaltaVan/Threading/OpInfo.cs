using System;
using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// The owner's side of one running operation: it cancels the operation and reads its progress,
    /// while the operation itself reports through <see cref="Token"/>.
    /// </summary>
    public class OpInfo
    {
        private readonly CancellationTokenSource cancellationSource;
        private readonly OpInfoToken token;

        public OpInfo()
            : this(CancellationToken.None)
        {
        }

        /// <summary>
        /// Creates an operation that is also cancelled when <paramref name="cancellationToken"/>
        /// is.
        /// </summary>
        public OpInfo(CancellationToken cancellationToken)
        {
            this.cancellationSource = cancellationToken.CanBeCanceled
                ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken)
                : new CancellationTokenSource();
            this.token = new OpInfoToken(this.cancellationSource.Token);
            this.token.ProgressChanged += (s, e) => ProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raised (on the reporting thread) whenever the operation's text or progress changes.
        /// </summary>
        public event EventHandler ProgressChanged;

        public OpInfoToken Token => token;

        public CancellationToken CancellationToken => cancellationSource.Token;

        public bool IsCancelled => cancellationSource.IsCancellationRequested;

        public void Cancel()
        {
            cancellationSource.Cancel();
        }

        public OpProgress GetProgress() => token.GetProgress();

        private static readonly System.Collections.Generic.Dictionary<OpId, double> operationWeights = new System.Collections.Generic.Dictionary<OpId, double>();

        /// <summary>
        /// Registers the weights of operations, once per program; a weight registered again replaces
        /// the earlier one.
        /// </summary>
        public static void RegisterOperationWeights(OperationWeight[] weights)
        {
            lock (operationWeights)
            {
                foreach (OperationWeight weight in weights)
                    operationWeights[weight.OpId] = weight.Weight;
            }
        }
    }
}
