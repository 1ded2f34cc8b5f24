/*
 * Publishes a one-session list as serialized bytes under MceStateFile, then attaches an MceState
 * whose change event prints each reported write time. It runs for one second and disposes the
 * state before the file.
 */
using System;
using System.Collections;
using System.Threading;
using Microsoft.MediaCenter.Samples.MemoryMappedFile;
using Microsoft.MediaCenter.Samples.MemoryMappedFile.SharedData;
using zaltaNia.MediaCenter.MceState.MceStateConsumer;
using zaltaNia.MediaCenter.MceState.MceStateInterfaces;

class Program
{
    static void Main()
    {
        MemoryFile mmf = new MemoryFile();
        mmf.Create("MceStateFile");
        MceSession session = new MceSession();
        session.LastWrite = DateTime.Now.Ticks;
        ArrayList lst = new ArrayList();
        lst.Add(session);
        mmf.Write(Serializer.ObjToBytes(lst));
        // Publishing comes first because the tests expect the constructor to throw when nothing
        // has been published.
        MceState state = new MceState();
        state.OnMceStateChange += delegate(object sender, MceStateChangeEventArgs e) { Console.WriteLine("session written at " + new DateTime(e.Session.LastWrite)); };
        state.StartCollecting();
        Thread.Sleep(1000);
        state.Dispose();
        mmf.Dispose();
    }
}
