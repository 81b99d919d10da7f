/*
 * Lets an activity start another activity and await its result as a Task. The three-type form is
 * general, and the one-type form fixes argument and result to Intent and adds an overload taking
 * launch options.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Java.Util.Concurrent;

namespace CALBEREL.SoldeTor.Android.Classes.Environment
{
	interface IActivityResultProvider<in TRequestCode> : IActivityResultProvider<TRequestCode, Intent, Intent>
	{
		Task<Intent> StartActivityAndGetResultAsync(TRequestCode requestCode, Intent intent, Bundle options);
	}

	interface IActivityResultProvider<in TRequestCode, in TArgument, TResult>
	{
		Task<TResult> StartActivityAndGetResultAsync(TRequestCode requestCode, TArgument intent);
	}
}
