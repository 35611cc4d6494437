/*
 * Keeps a map from pipe name to Pen for emulated pens, guarded by a lock on the map itself.
 * Enumerate rebuilds the map from the pipe names the emulator's PenManager lists. The arrival and
 * removal events, subscribed in the constructor, add, replace or drop single entries. Each pen is
 * made the same way: connect a NamedPipeClientStream with ConnectTimeout, hand it to a FactoryPen
 * for the handshake, then call CreatePen. Reconnect finds a pen's pipe name by reference and opens
 * a fresh stream on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using Evmetix.Live.Common;
using Evmetix.Live.Common.Ape;

namespace Evmetix.Live.PenDriver
{
    #region Emulator PenSource
    internal class EmulatorPenSource : IPenSource
    {
        /// <summary>
        /// Milliseconds, as NamedPipeClientStream.Connect takes them; Connect throws
        /// TimeoutException when the pipe server does not answer within this time.
        /// </summary>
        private const int DefaultConnectTimeout = 5000;
        private readonly Dictionary<string, Pen> _managedPensDictionary;
        public int ConnectTimeout { get; set; }

        public EmulatorPenSource()
        {
            ConnectTimeout = DefaultConnectTimeout;
            _managedPensDictionary = new Dictionary<string, Pen>();
            // Handlers are attached before Enumerate is ever called, so events can change the map
            // at any time; every handler therefore takes the same lock as the public members.
            Emulator.PenManager.Instance.DeviceArrivalEvent += HandleDeviceArrivalEvent;
            Emulator.PenManager.Instance.DeviceRemovalEvent += HandleDeviceRemovedEvent;
        }

        #region IPenSource Members

        public void Enumerate()
        {
            lock (_managedPensDictionary)
            {
                // The map is rebuilt from scratch on each call, and a pipe that fails to connect
                // or to hand over a pen is simply left out.
                _managedPensDictionary.Clear();
                foreach (var pipeName in Emulator.PenManager.Instance.EnumeratePipeNames())
                {
                    // A try per pipe, so one failing pipe is logged and the loop goes on with the
                    // next name.
                    try
                    {
                        var sourceFactory = new FactoryPen(this, new ClientCommandsFactory());
                        var pipeClient = new NamedPipeClientStream(pipeName);
                        Pen newPen;
                        try
                        {
                            pipeClient.Connect(ConnectTimeout);
                            sourceFactory.Connect(pipeClient);
                            newPen = sourceFactory.CreatePen();
                        }
                        catch
                        {
                            // The stream is disposed only on failure, and the exception is
                            // rethrown so the catches below log it; on success the stream stays
                            // open for the new pen.
                            pipeClient.Dispose();
                            throw;
                        }
                        // Add throws ArgumentException if the same pipe name is listed twice; that
                        // lands in the last catch and the first pen is kept.
                        _managedPensDictionary.Add(pipeName, newPen);
                    }
                    catch (Common.Ape.Exceptions.ProtocolException ex)
                    {
                        Logger.Warn(
                            "Failed to communicate with the pen because of a protocol error.",
                            ex);
                    }
                    catch (Common.Ape.Exceptions.IncompatibleException ex)
                    {
                        Logger.Warn(
                            "Failed to communicate with the pen because of incompatible APE major version.",
                            ex);
                    }
                    catch (System.Runtime.Serialization.SerializationException ex)
                    {
                        Logger.Warn(
                            "Failed to communicate with the pen because of problem parsing a Json file.", ex);
                    }
                    catch (Common.Ape.Exceptions.StatusCodeException ex)
                    {
                        Logger.Warn("Problem getting the Json file", ex);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("Failed to communicate with the pen because of problem parsing a Json file.",
                                    ex);
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan comparing values by reference, so a different Pen that is merely equal is
        /// not matched. It returns the first matching key, or "" when none matches, e.g. a pen
        /// already removed by HandleDeviceRemovedEvent.
        /// </summary>
        public static string FindKey(Dictionary<string, Pen> lookup, Pen value)
        {
            foreach (var pair in lookup.Where(pair => ReferenceEquals(pair.Value, value)))
            {
                return pair.Key;
            }
            return "";
        }

        public Stream Reconnect(Pen pen)
        {
            Logger.Info("Trying to reconnect emulator pen.");
            NamedPipeClientStream pipeClient = null;
            lock (_managedPensDictionary)
            {
                // If the pen is not in the map, or FindKey gives "", pipeClient stays null and
                // null is returned, so callers must handle a null stream.
                if (_managedPensDictionary.ContainsValue(pen))
                {
                    var pipeName = FindKey(_managedPensDictionary, pen);
                    if (pipeName.Length > 0)
                    {
                        pipeClient = new NamedPipeClientStream(pipeName);
                        // Connect runs inside the lock, so Enumerate, Pens and both event handlers
                        // wait up to ConnectTimeout while this connects.
                        pipeClient.Connect(ConnectTimeout);
                    }
                }
            }
            return pipeClient;
        }

        /// <summary>
        /// Close and Dispose each have their own try, so a failing Close still lets Dispose run.
        /// Both failures are only logged, never rethrown.
        /// </summary>
        public void ForceCloseStream(Stream stream)
        {
            try
            {
                Logger.Info("Closing Stream.");
                stream.Close();
            }
            catch (Exception ex)
            {
                Logger.Info("Exception when closing emulated pen stream ", ex);
            }
            try
            {
                stream.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Info("Exception when disposing emulated pen stream ", ex);
            }
        }

        public event FireConnectEventDelegate FireConnectEvent;

        public IEnumerable<Pen> Pens
        {
            get
            {
                Dictionary<string, Pen> managedPens;
                lock (_managedPensDictionary)
                {
                    // The copy is filled under the lock and its Values collection is returned, so
                    // callers iterate a snapshot that later enumerations and events do not change.
                    managedPens = new Dictionary<string, Pen>();
                    foreach (var pair in _managedPensDictionary)
                    {
                        managedPens.Add(pair.Key, pair.Value);
                    }
                    return managedPens.Values;
                }
            }
        }
    

        #endregion

        /// <summary>
        /// Raised by the emulator when a pen pipe appears. A pen is built only if someone
        /// subscribes to FireConnectEvent. The connect and handshake run outside the lock; then,
        /// under the lock, any pen already stored for the same pipe name is disconnected and
        /// announced as gone before the new one takes its place. All exceptions are logged and
        /// swallowed here.
        /// </summary>
        private void HandleDeviceArrivalEvent(object sender, string pipeName)
        {
            try
            {
                Logger.Info(
                    "Evmetix Live PenDriver received connect event from pendriver.emulator pen. Pipe name = " + pipeName);
                // A local copy, so an unsubscribe between the null check and the call cannot leave
                // a null delegate to invoke.
                var handler = FireConnectEvent;
                if (null != handler)
                {
                    var sourceFactory = new FactoryPen(this, new ClientCommandsFactory());
                    var pipeClient = new NamedPipeClientStream(pipeName);
                    // Checked before Connect, so this only logs and does not gate anything.
                    if (pipeClient.CanWrite && pipeClient.CanRead)
                    {
                        Logger.Info("Pipe Client Ready!");
                    }
                    Pen newPen;
                    try
                    {
                        pipeClient.Connect(ConnectTimeout);
                        sourceFactory.Connect(pipeClient);
                        newPen = sourceFactory.CreatePen();
                    }
                    catch
                    {
                        pipeClient.Dispose();
                        throw;
                    }

                    lock (_managedPensDictionary)
                    {
                        Pen oldPen;
                        if (_managedPensDictionary.TryGetValue(pipeName, out oldPen) && null != oldPen)
                        {
                            oldPen.Disconnect();
                            oldPen.SendDisconnectEvent();
                        }
                        _managedPensDictionary[pipeName] = newPen;
                    }

                    // Raised after the lock is released, so subscribers can read Pens without
                    // waiting on this handler.
                    handler(this, newPen);
                }
                else
                {
                    Logger.Warn("No one is subscribing for internal connect events.");
                }
            }
            catch (Common.Ape.Exceptions.ProtocolException ex)
            {
                Logger.Warn(
                    "Failed to communicate with the pen because of a protocol error.",
                    ex);
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                Logger.Warn(
                    "Problem parsing a Json file.", ex);
            }
            catch (Exception ex)
            {
                Logger.Warn("unexpected exception.", ex);
            }
        }

        /// <summary>
        /// The entry is removed only when it holds a non-null pen. The pen is disconnected and its
        /// disconnect event sent while the lock is still held.
        /// </summary>
        private void HandleDeviceRemovedEvent(object sender, string pipeName)
        {
            Logger.Info(
                "Evmetix Live PenDriver received disconnect event from pendriver.emulator pen. Pipe name = " + pipeName);
            lock (_managedPensDictionary)
            {
                if (_managedPensDictionary.ContainsKey(pipeName))
                {
                    var pen = _managedPensDictionary[pipeName];
                    if (null != pen)
                    {
                        _managedPensDictionary.Remove(pipeName);
                        pen.Disconnect();
                        pen.SendDisconnectEvent();
                    }
                }
            }
        }

        public void DisconnectPen(PenId id)
        {
        }
    }

    #endregion
}
