/*
 * Checks that a packet event hands its buffer and format to an IPacketListener. It also checks
 * that ShutdownHandlerStack runs registered handlers in reverse order when their application
 * domain unloads. The second test registers handlers inside a separate domain and records their
 * calls back in the test's domain.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Shutdown;
using PacketEvents;
using Pelvenia.FFMPEG;
using Xunit;

namespace Pelvenia.Tests
{
    public class MediaTests
    {
        class Listener : IPacketListener
        {
            public byte[] Read;
            public int SampleRate, Channels;

            /// <summary>
            /// Copies exactly BufferSize bytes from the pointer and returns that count.
            /// </summary>
            public int AVPacketReceived(NewPacketEventArgs e)
            {
                Read = new byte[e.BufferSize];
                Marshal.Copy(e.PacketBuffer, Read, 0, e.BufferSize);
                SampleRate = e.SampleRate;
                Channels = e.Channels;
                return e.BufferSize;
            }
        }

        [Fact]
        public void PacketEventCarriesBufferAndFormatToTheListener()
        {
            var packet = new byte[] { 1, 2, 3, 4, 5 };
            var handle = GCHandle.Alloc(packet, GCHandleType.Pinned);
            try
            {
                var listener = new Listener();
                NewPacketEventHandler handler = (sender, e) => listener.AVPacketReceived(e);
                // BufferSize is 3, so only the first three of the five pinned bytes should reach
                // the listener.
                handler(this, new NewPacketEventArgs(handle.AddrOfPinnedObject(), 3, 1152, 1, 2, 3, 48000));
                Assert.Equal(new byte[] { 1, 2, 3 }, listener.Read);
                Assert.Equal(48000, listener.SampleRate);
                Assert.Equal(2, listener.Channels);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Deriving from MarshalByRefObject keeps the recorder in the test's domain, so handlers in
        /// the other domain call back into it through a proxy.
        /// </summary>
        public class Recorder : MarshalByRefObject
        {
            public readonly List<string> Ran = new List<string>();
            public void Add(string name) { Ran.Add(name); }
        }

        /// <summary>
        /// Created inside the new domain, so the handlers go onto that domain's
        /// ShutdownHandlerStack instance.
        /// </summary>
        public class Registrar : MarshalByRefObject
        {
            public void Register(Recorder recorder)
            {
                ShutdownHandlerStack.Instance.Register((sender, e) => recorder.Add("first"));
                ShutdownHandlerStack.Instance.Register((sender, e) => recorder.Add("second"));
            }
        }

        [Fact]
        public void ShutdownHandlersRunLastFirstWhenTheDomainUnloads()
        {
            var domain = AppDomain.CreateDomain("shutdown", null, AppDomain.CurrentDomain.SetupInformation);
            var recorder = new Recorder();
            ((Registrar)domain.CreateInstanceAndUnwrap(typeof(Registrar).Assembly.FullName, typeof(Registrar).FullName)).Register(recorder);
            // No handler runs just because it was registered.
            Assert.Empty(recorder.Ran);

            // Unloading runs the handlers: "second" was registered last and runs first.
            AppDomain.Unload(domain);
            Assert.Equal(new[] { "second", "first" }, recorder.Ran);
        }
    }
}
