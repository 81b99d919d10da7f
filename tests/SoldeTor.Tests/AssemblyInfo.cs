using Xunit;

// The app keeps its state in statics (settings store, the platform stand-in, Xamarin.Forms' Device), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
