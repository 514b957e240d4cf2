/*
 * Spreads items over a fixed number of unbounded channels by the hash of a key taken from each
 * item, with one consumer loop per channel. Items with equal keys always reach the same channel,
 * so they are handed to the callback one at a time in enqueue order, while different channels run
 * concurrently. All consumers share one cancellation source that StopConsumers signals.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Helpers;

namespace TELTATRA.Source.Opc.Runtime.SourceConnection
{
    /// <summary>
    /// Provides partitioning for the items that are process with a <see cref="Channel{T}"/>.
    /// </summary>
    /// <typeparam name="T">Item to be process.</typeparam>
    public class PartitionedChannel<T>
    {
        private readonly Func<T, object> _partitionKeySelector;
        private readonly Func<T, Task> _consumeCallback;
        private readonly CancellationTokenSource _consumersCts;
        private Channel<T>[] _partitions;

        /// <summary>
        /// numberOfPartitions must be positive: zero makes Enqueue divide by zero.
        /// </summary>
        public PartitionedChannel(int numberOfPartitions,
            Func<T, object> partitionKeySelector, Func<T, Task> consumeCallback)
        {
            _partitions = new Channel<T>[numberOfPartitions];
            _partitionKeySelector = partitionKeySelector;
            _consumeCallback = consumeCallback;

            _consumersCts = new CancellationTokenSource();
            for (var index = 0; index < numberOfPartitions; index++)
            {
                _partitions[index] = Channel.CreateUnbounded<T>();

                // A copy per pass so each consumer reads its own partition, not the final index.
                var currentIndex = index;// Save current index id
                _ = Task.Factory.StartNew(() =>
                            ConsumeItems(_consumersCts.Token, _partitions[currentIndex].Reader),
                    TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// To be used to cancel the join threads
        /// </summary>
        public void StopConsumers()
        {
            _consumersCts.Cancel();
        }

        /// <summary>
        /// The key selector must not return null, since its hash code is taken directly.
        /// </summary>
        public void Enqueue(T item)
        {
            var key = _partitionKeySelector(item);
            // Example with 4 partitions: a hash of -7 gives -7 % 4 = -3, which the correction
            // below turns into 1.
            var hashKey = key.GetHashCode() % _partitions.Length;
            //hashkey returns an inverted int when it's negative.
            if (hashKey < 0)
                hashKey += _partitions.Length;
            
            var partition = _partitions[hashKey];
            partition.Writer.TryWrite(item);

            // A debug line is logged whenever the backlog is an exact multiple of 1000, such as
            // 1000 or 2000.
            var partitionLength = partition.Reader.Count;
            if(partitionLength > 0 && partition.Reader.Count % 1000 == 0)
                Logger.Log(MessageType.Debug, $"Channel partition has {partitionLength} pending items");
        }

        /// <summary>
        /// A failing callback is logged with the item and the loop moves on to the next item; the
        /// loop ends once cancellation has been requested.
        /// </summary>
        private async  void ConsumeItems(CancellationToken cancellationToken, ChannelReader<T> partition)
        {
            var item = default(T);
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    item = await partition.ReadAsync(cancellationToken);
                    await _consumeCallback.Invoke(item);
                }
                catch (Exception e)
                {
                    TELTATRA.BusinessCore.Helpers.Logger.LogException(e, 0, 901, $"Partition consumer encounter exception when processing {item}");
                }   
            }
        }
    }
}
