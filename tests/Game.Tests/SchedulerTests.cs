using System;
using UnityEngine;
using Xunit;

// EventUtils.CallAfter through the Scheduler singleton, on the engine stand-in's frame clock.
public class SchedulerTests : IDisposable
{
	public SchedulerTests()
	{
		EngineHost.Reset();
	}

	public void Dispose()
	{
		EngineHost.Reset();
	}

	[Fact]
	public void CallAfterFiresOnceTheClockPassesTheDelayAndNotBefore()
	{
		int calls = 0;
		EventUtils.CallAfter(0.5f, false, () => calls++);

		EngineHost.Run(0.4f);
		Assert.Equal(0, calls);
		EngineHost.Run(0.2f);
		Assert.Equal(1, calls);
		EngineHost.Run(1f);
		Assert.Equal(1, calls);
	}
}
