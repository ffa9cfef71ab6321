/*
 * Runs a search of type T on the thread pool against the current grid layout, and also offers a
 * blocking wrapper. The Begin method creates a new T and hands it the six numbers, the layout and
 * the state through BeginRead. It then queues the operation and returns it as the IAsyncResult.
 * The End method waits on that result's wait handle and then reads GetPath. QueueCallback calls
 * Step until IsCompleted; EndRead is called only when Step throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mineria.Data;

public sealed class PagedDataLoader<T> : DisposableObject, IBattleGrid where T : IAsyncOperation, new()
{
	public PagedDataLoader ()
	{
	}

	#region Backing Variables
	IGridSize _backingModel;
	#endregion
	#region Field Wrappers
	public IGridSize _Model
	{
		get{return _backingModel;}
		set{_backingModel = value;}
	}
	#endregion

	public IGridSize CurrentLayout() { return _Model; }

	public void ApplyInformationLayout(IGridSize layout) { _Model = layout; }

	public System.Collections.Generic.List<Point> CalculateClosestSingleUnitDivisions(
		int nType, int nPoints, int nRadius, int nDecay,
		int nMin, int nMax)
	{
		// Blocks the caller until the worker finishes, because End waits without a timeout.
		System.IAsyncResult request = BeginCalculateClosestSingleUnitDivisions(nType, nPoints, nRadius, nDecay, nMin, nMax, null);
		List<Point> result = EndCalculateClosestSingleUnitDivisions(request);
		ReferenceUtil.DestroyAndClear(ref request);
		return result;
	}

	#region APM
	public System.IAsyncResult BeginCalculateClosestSingleUnitDivisions(
		int nType, int nPoints, int nRadius, int nDecay,
		int nMin, int nMax, object state)
	{
		T test_object = new T();
		
		test_object.BeginRead(nType, nPoints, nRadius, nDecay,
			nMin, nMax, _Model, state);

		System.Threading.ThreadPool.QueueUserWorkItem(this.QueueCallback, test_object);
		// The cast requires T to also implement IAsyncResult; otherwise it throws
		// InvalidCastException.
		return (System.IAsyncResult)test_object;
	}

	public System.Collections.Generic.List<Point> EndCalculateClosestSingleUnitDivisions(System.IAsyncResult async)
	{
		List<Point> result = null;
		// GetPath is read only after the wait handle has been signalled.
		if (async.AsyncWaitHandle.WaitOne() == true)
			result = (async as IAsyncOperation).GetPath();
		return result;
	}

	private void QueueCallback(object arg)
	{
		IAsyncOperation thread = arg as IAsyncOperation;
		try
		{
			// Calls Step repeatedly until the operation reports completion. An exception is
			// logged and followed by EndRead.
			while(thread.IsCompleted == false)
			{
				thread.Step();
			}
		}
		catch (System.Exception ex)
		{
			DebugLog.LogErrorFormat(ex.ToString(), new object[0]);
			thread.EndRead();
		}
	}
	#endregion

	#region Cleanup
	protected override void _DisposeInternal()
	{
		// Only this object's layout reference is dropped; operations already queued keep the
		// reference they were given in BeginRead.
		_backingModel = null;
	}
	#endregion
}
