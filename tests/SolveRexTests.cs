/*
 * Xunit tests that pin down how the command and property-change helpers behave, and check that a
 * model like the devices' survives a deep copy and a DataContractSerializer round trip.
 * SampleModel is the model used by the last three tests. Each test builds its own objects, so no
 * state is shared and the tests can run in any order.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;

    using AldaTia.Utilities.Helpers;
    using SolveRex.ViewModel;
    using Xunit;

    /// <summary>
    /// A model as the devices are: a ViewModelBase saved with DataContractSerializer and deep-copied.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SampleModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for Label. The setter raises the change after storing, so handlers read
        /// the new value.
        /// </summary>
        private string label;

        [DataMember]
        public string Label
        {
            get { return this.label; }
            set
            {
                this.label = value;
                // The name raised comes from the lambda, and the test below expects "Label".
                this.OnPropertyChanged(() => Label);
            }
        }

        /// <summary>
        /// Partner can form a cycle. IsReference = true makes the serializer write each object once
        /// and restore the cycle instead of failing on it.
        /// </summary>
        [DataMember]
        public SampleModel Partner { get; set; }

        /// <summary>
        /// The test below expects this to raise a single change with an empty property name.
        /// </summary>
        public void Refresh()
        {
            this.RaiseAllPropertyChanged();
        }
    }

    public class SolveRexTests
    {
        [Fact]
        public void DelegateCommandRunsItsActionWhileItsConditionHolds()
        {
            bool allowed = false;
            object received = null;
            // The condition reads the captured allowed variable, so CanExecute follows later
            // changes to it without building a new command.
            var command = new DelegateCommand(p => received = p, p => allowed);
            var senders = new List<object>();
            command.CanExecuteChanged += (s, e) => senders.Add(s);

            Assert.False(command.CanExecute(null));
            allowed = true;
            // Exactly one CanExecuteChanged is expected from this call, with the command itself as
            // sender.
            command.RaiseCanExecuteChanged();
            Assert.True(command.CanExecute(null));
            command.Execute(42);

            Assert.Equal(42, received);
            Assert.Equal(new object[] { command }, senders);
        }

        [Fact]
        public void DelegateCommandWithoutConditionRaisesOnlyWhenAsked()
        {
            int runs = 0;
            int changes = 0;
            // With no condition given, CanExecute is expected to be true and no change event to
            // fire until it is raised by hand.
            var command = new DelegateCommand(() => runs++, false);
            command.CanExecuteChanged += (s, e) => changes++;

            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(1, runs);
            Assert.Equal(0, changes);
            command.RaiseCanExecuteChanged();
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ViewModelBaseRaisesThePropertyNameOfTheLambda()
        {
            var model = new SampleModel();
            var names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            model.Label = "A";
            model.Refresh();

            Assert.Equal(new[] { "Label", string.Empty }, names);
        }

        [Fact]
        public void ModelSurvivesDeepCopyWithoutItsSubscribers()
        {
            var model = new SampleModel { Label = "unit 1" };
            // A subscriber that is not serializable: the event must not be copied.
            model.PropertyChanged += (s, e) => this.GetHashCode();

            // The copy keeps Label, but later edits to it must not reach the original.
            SampleModel copy = DeepCopyHelper.DeepCopy(model);
            var names = new List<string>();
            copy.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            copy.Label = "unit 2";

            Assert.Equal("unit 1", model.Label);
            // Only the copy's own handler runs, once, so the original's handler was not carried
            // over.
            Assert.Equal(new[] { "Label" }, names);
        }

        [Fact]
        public void ModelSurvivesDataContractRoundTripKeepingReferences()
        {
            var first = new SampleModel { Label = "first" };
            var second = new SampleModel { Label = "second", Partner = first };
            // This closes the cycle first → second → first.
            first.Partner = second;
            var serializer = new DataContractSerializer(typeof(SampleModel));

            SampleModel read;
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, first);
                // Rewinds the stream so reading starts from the beginning.
                stream.Position = 0;
                read = (SampleModel)serializer.ReadObject(stream);
            }

            Assert.Equal("first", read.Label);
            Assert.Equal("second", read.Partner.Label);
            // Same instance, not an equal duplicate, so the cycle was rebuilt.
            Assert.Same(read, read.Partner.Partner);
        }
    }
}
