// Stand-in for Unity.Netcode: named messages travel for real between a host and the players that
// join it, over TCP on 127.0.0.1, and a joined player handles them on its frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode
{
    public enum NetworkDelivery
    {
        Reliable
    }

    public class NetworkManager
    {
        public const ulong ServerClientId = 0;

        private TcpListener listener;
        private readonly ConcurrentQueue<(string, byte[])> received = new ConcurrentQueue<(string, byte[])>();

        public static NetworkManager Singleton { get; private set; }

        public bool IsServer { get; private set; }

        public bool IsListening { get; private set; }

        public CustomMessagingManager CustomMessagingManager { get; } = new CustomMessagingManager();

        // A port of 0 makes a host that nobody can join.
        public static NetworkManager StartHost(int port)
        {
            Singleton = new NetworkManager { IsServer = true, IsListening = true };
            if (port != 0)
            {
                Singleton.listener = new TcpListener(IPAddress.Loopback, port);
                Singleton.listener.Start();
            }
            return Singleton;
        }

        public static NetworkManager StartClient(int port)
        {
            Singleton = new NetworkManager { IsListening = true };
            BinaryReader host = new BinaryReader(new TcpClient("127.0.0.1", port).GetStream());
            new Thread(() => Singleton.Read(host)) { IsBackground = true }.Start();
            return Singleton;
        }

        // Run once a frame: the host takes the players that came, a player handles every
        // message that came.
        public void NetworkUpdate()
        {
            while (listener != null && listener.Pending())
            {
                CustomMessagingManager.Players.Add(new BinaryWriter(listener.AcceptTcpClient().GetStream()));
            }
            while (received.TryDequeue(out (string Name, byte[] Payload) message))
            {
                CustomMessagingManager.Handle(message.Name, ServerClientId, message.Payload);
            }
        }

        private void Read(BinaryReader host)
        {
            try
            {
                while (true)
                {
                    received.Enqueue((host.ReadString(), host.ReadBytes(host.ReadInt32())));
                }
            }
            catch (IOException)
            {
                IsListening = false;
            }
        }
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        internal readonly List<BinaryWriter> Players = new List<BinaryWriter>();
        private readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback)
        {
            handlers[name] = callback;
        }

        // Reaches every joined player; the host does not get its own message. A player who has
        // quit is dropped.
        public void SendNamedMessageToAll(string messageName, FastBufferWriter messageStream, NetworkDelivery networkDelivery)
        {
            byte[] payload = messageStream.ToArray();
            foreach (BinaryWriter player in Players.ToArray())
            {
                try
                {
                    player.Write(messageName);
                    player.Write(payload.Length);
                    player.Write(payload);
                    player.Flush();
                }
                catch (IOException)
                {
                    Players.Remove(player);
                }
            }
        }

        // A message with no handler is dropped.
        internal void Handle(string name, ulong sender, byte[] payload)
        {
            if (handlers.TryGetValue(name, out HandleNamedMessageDelegate handler))
            {
                handler(sender, new FastBufferReader(payload));
            }
        }
    }

    public sealed class FastBufferWriter : IDisposable
    {
        private readonly MemoryStream buffer;

        public FastBufferWriter(int size, Allocator allocator)
        {
            buffer = new MemoryStream(size);
        }

        public void WriteValueSafe<T>(in T value) where T : unmanaged
        {
            buffer.Write(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in value)));
        }

        public byte[] ToArray()
        {
            return buffer.ToArray();
        }

        /// <summary>
        /// Empty here; the library's Dispose frees the writer's native buffer. That writer also
        /// cannot grow past its size unless a larger maxSize is given, while this MemoryStream
        /// grows.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class FastBufferReader
    {
        private readonly byte[] data;
        private int position;

        public FastBufferReader(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Reading past the end throws ArgumentOutOfRangeException here, where the library throws
        /// OverflowException.
        /// </summary>
        public void ReadValueSafe<T>(out T value) where T : unmanaged
        {
            value = MemoryMarshal.Read<T>(data.AsSpan(position));
            position += Unsafe.SizeOf<T>();
        }
    }

    public class NetworkObject
    {
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer
        {
            get { return NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer; }
        }

        public NetworkObject NetworkObject { get; } = new NetworkObject();
    }
}
