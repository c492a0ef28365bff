/*
 * Checks change notification and ownership in the model collections. Item edits surface as
 * collection resets. Graphs are tied to their panel or cut loose as they are replaced, cleared or
 * handed in as a new collection. A chain's stopped state survives moving a step, and the chain's
 * lock is released when a change handler throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Fenvitro.Briverel.Graphics;
using Fenvitro.Briverel.Misc;
using Fenvitro.Briverel.Models;
using Fenvitro.Briverel.StreamService;
using Numerics;
using Xunit;

namespace BRIVEREL.Tests
{
    public class ModelCollectionsTests
    {
        [Fact]
        public void ItemEditsResetTheCollectionUntilTheItemsAreCleared()
        {
            var line = new OutputSelectionElement.AngleFrequencyLine();
            // The collection watches each item it holds and reports an item's edit as a
            // CollectionChanged reset.
            var lines = new TrulyObservableCollection<OutputSelectionElement.AngleFrequencyLine> { line };
            int resets = 0;
            lines.CollectionChanged += (s, e) => resets++;

            line.angle = 30;
            // Clear raises its own reset and stops watching the item, so the edit after it raises
            // nothing.
            lines.Clear();
            line.angle = 60;

            // One reset for the edit, one for the clear, none for the cleared item's edit.
            Assert.Equal(2, resets);
        }

        [Fact]
        public void GraphsReplacedClearedOrHandedInAreTiedToThePanelOrCutLoose()
        {
            var panel = new GraphicVMBase();
            GraphicVMElement first = new GraphicVMElement(), second = new GraphicVMElement();
            panel.graphics.Add(first);

            // Setting by index cuts the old graph loose and ties the new one to the panel.
            panel.graphics[0] = second;
            Assert.Null(first.graphicVMBase);
            Assert.Same(panel, second.graphicVMBase);

            panel.graphics.Clear();
            Assert.Null(second.graphicVMBase);
            int dirty = 0;
            panel.OnIsDirty += (s, e) => dirty++;
            // Once cleared, the graph's edits no longer mark the panel dirty.
            second.type = GraphicType.GroupDelay;
            Assert.Equal(0, dirty);

            // Assigning a whole new collection ties the graphs it already holds to the panel.
            panel.graphics = new ObservableCollection<GraphicVMElement> { first };
            Assert.Same(panel, first.graphicVMBase);
        }

        [Fact]
        public void MovingAStepKeepsAStoppedChainStopped()
        {
            var first = new GainRampFilter { bufferSize = 4 };
            var chain = new FiltersCollection<IFilter> { parentOfChildren = new GainRampFilter() };
            chain.Add(first);
            chain.Add(new GainRampFilter { bufferSize = 4 });
            chain.state = FilterState.State.Stopped;
            first.GainDb = -20;

            // After Move the step must still be stopped; otherwise the 0 dB change would ramp up
            // from −20 dB and the first sample would fall below 1.
            chain.Move(0, 1);
            first.GainDb = 0;

            // A stopped step takes a new gain at once; a running one would ramp to it.
            AudioBuffer output;
            first.RT_ResetOutputBuffers();
            first.RT_ProcessBuffer(new AudioBuffer { data = new double[] { 1, 1, 1, 1 } }, out output);
            Assert.Equal(1.0, output.data[0], 12);
        }

        [Fact]
        public void AThrowingHandlerStillReleasesTheChainLock()
        {
            var chain = new FiltersCollection<IFilter> { lockObject = new LockObject() };
            chain.CollectionChanged += (s, e) => { throw new InvalidOperationException(); };

            Assert.Throws<InvalidOperationException>(() => chain.Add(new GainRampFilter()));

            // The lock is tried from another thread for up to one second, because Monitor is
            // re-entrant and this thread could enter it even if it were still held.
            bool free = Task.Run(() =>
            {
                if (!Monitor.TryEnter(chain.lockObject, 1000)) { return false; }
                Monitor.Exit(chain.lockObject);
                return true;
            }).Result;
            Assert.True(free);
        }
    }
}
