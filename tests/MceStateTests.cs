/*
 * Tests MceState against a shared file that each test fills itself: Publish serializes a fresh
 * session list into it, Attach starts an MceState that appends each raised LastWrite to raised,
 * and WaitForRaised polls that list. xUnit builds a new instance for each test and calls Dispose
 * afterwards, which frees the state before the file.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Microsoft.MediaCenter.Samples.MemoryMappedFile;
using Microsoft.MediaCenter.Samples.MemoryMappedFile.SharedData;
using Xunit;
using zaltaNia.MediaCenter.MceState.MceStateConsumer;
using zaltaNia.MediaCenter.MceState.MceStateInterfaces;

public class MceStateTests : IDisposable
{
    MemoryFile mmf = new MemoryFile();
    MceState state;
    ArrayList raised = new ArrayList();

    void Publish(params long[] lastWrites)
    {
        ArrayList lst = new ArrayList();
        foreach (long lastWrite in lastWrites)
        {
            MceSession session = new MceSession();
            session.LastWrite = lastWrite;
            lst.Add(session);
        }
        mmf.Write(Serializer.ObjToBytes(lst));
    }

    void Attach()
    {
        state = new MceState();
        state.OnMceStateChange += (sender, e) => raised.Add(e.Session.LastWrite);
        state.StartCollecting();
    }

    void WaitForRaised(int count)
    {
        // Waits at most 50 rounds of 100 ms, then requires the exact count, so extra events fail
        // as well as missing ones.
        for (int i = 0; i < 50 && raised.Count < count; i++)
            Thread.Sleep(100);
        Assert.Equal(count, raised.Count);
    }

    public void Dispose()
    {
        if (state != null)
            state.Dispose();
        mmf.Dispose();
    }

    [Fact]
    public void AttachIsRefusedWhenNothingIsPublished()
    {
        // No file was created here, and xUnit's Throws requires exactly Exception, not a subclass.
        Assert.Throws<Exception>(() => new MceState());
    }

    [Fact]
    public void RaisesNewerSessionsOnlyAndSkipsUnreadableBytes()
    {
        mmf.Create("MceStateFile");
        Publish(1, 1);
        Attach();
        WaitForRaised(2);
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        // Unreadable bytes must leave collection running; the test only checks that something was
        // printed.
        mmf.Write(new byte[] { 1, 2, 3 });
        Thread.Sleep(1200);
        Assert.NotEmpty(printed.ToString());
        // This handler publishes again during the event, which supplies the fourth event.
        state.OnMceStateChange += (sender, e) => Publish(DateTime.Now.Ticks);
        long now = DateTime.Now.Ticks;
        Publish(1, now);
        WaitForRaised(4);
        // Session 1 was already seen, so it is not raised again.
        Assert.Equal(now, raised[2]);
    }

    [Fact]
    public void StopPausesRestartResendsAllAndDisposeEnds()
    {
        mmf.Create("MceStateFile");
        Publish(1);
        Attach();
        WaitForRaised(1);
        state.StopCollecting();
        Publish(1, DateTime.Now.Ticks);
        Thread.Sleep(700);
        Assert.Single(raised);
        state.StartCollecting();
        // Restarting raises both published sessions, including the 1 already seen, so the count
        // goes from 1 to 3.
        WaitForRaised(3);
        state.Dispose();
        Publish(DateTime.Now.Ticks);
        Thread.Sleep(700);
        Assert.Equal(3, raised.Count);
    }
}
