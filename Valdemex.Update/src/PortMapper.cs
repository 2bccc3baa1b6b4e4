/*
 * Keeps TCP and UDP forwards of one private/public port pair on each NAT router found by Mono.Nat
 * discovery. The constructor hooks the static NatUtility device events, and Start begins
 * discovery. Each found device is added once to a shared list, and MapPort is then run over every
 * listed device. Stop ends discovery and deletes both mappings from each device. Status text goes
 * to OnMessage listeners.
 */
using Mono.Nat;
using System;
using System.Collections.Generic;

namespace Valdemex.Update
{
	public class PortMapper
	{
		/// <summary>
		/// Filled by OnDeviceFound and locked while it is iterated or changed.
		/// </summary>
		private readonly List<INatDevice> devices;

		private readonly Mapping tcpMapping;

		private readonly Mapping udpMapping;

		public event EventHandler OnRouterFound;

		public event EventHandler<PortMapperMessageCallbackArgs> OnMessage;

		private string Description
		{
			get;
			set;
		}

		private int PrivatePort
		{
			get;
			set;
		}

		private int PublicPort
		{
			get;
			set;
		}

		public bool IsRunning { get; private set; }

		/// <summary>
		/// Both mappings share the constructor's ports, so the TCP value also stands for UDP.
		/// </summary>
		public int MappedPort
		{
			get
			{
				return tcpMapping.PublicPort;
			}
		}

		public PortMapper(string description, int privatePort, int publicPort)
		{
			Description = description;
			PrivatePort = privatePort;
			PublicPort = publicPort;
			devices = new List<INatDevice>();
			tcpMapping = new Mapping(Protocol.Tcp, PrivatePort, PublicPort);
			tcpMapping.Description = description;
			udpMapping = new Mapping(Protocol.Udp, PrivatePort, PublicPort);
			udpMapping.Description = description;
			// These handlers are attached here rather than in Start, so they remain attached after
			// Stop.
			NatUtility.DeviceFound += new EventHandler<DeviceEventArgs>(OnDeviceFound);
			NatUtility.DeviceLost += new EventHandler<DeviceEventArgs>(OnDeviceLost);
		}

		public void Start()
		{
			if (IsRunning)
			{
				return;
			}
			SendMessage(new Guid("ad5dacdb-d742-4c68-9be8-012f05565fe6").ToString());
			// IsRunning makes repeated Start or Stop calls no-ops.
			IsRunning = true;
			NatUtility.StartDiscovery();
		}

		public void Stop()
		{
			if (!IsRunning)
			{
				return;
			}
			IsRunning = false;
			SendMessage("Stopping port mapping...");
			NatUtility.StopDiscovery();
			lock (devices)
			{
				foreach (var device in devices)
				{
					try
					{
						// If the TCP deletion throws MappingException, the UDP deletion on that
						// device is skipped and the loop moves on.
						device.DeletePortMap(tcpMapping);
						SendMessage($"Successfully deleted {tcpMapping}");
						device.DeletePortMap(udpMapping);
						SendMessage($"Successfully deleted {udpMapping}");
					}
					catch (MappingException ex)
					{
						SendMessage($"Error deleting port: {ex.Message}");
					}
				}
			}
			SendMessage("Port mapping stopped successfully");
		}

		public void MapPort()
		{
			SendMessage($"Beginning to map port {MappedPort}...");
			lock (devices)
			{
				// Each discovery re-sends the mappings to every known router, not only the new
				// one.
				foreach (var device in devices)
				{
					try
					{
						device.CreatePortMap(tcpMapping);
						device.CreatePortMap(udpMapping);
					}
					catch (Exception)
					{
						SendMessage($"Failed to map port using: {tcpMapping} for device: {device}");
					}
				}
			}
		}

		private void OnDeviceFound(object sender, DeviceEventArgs args)
		{
			SendMessage("Router found...");
			lock (devices)
			{
				bool known = devices.Contains(args.Device);
				// Only a new device raises OnRouterFound, but MapPort still runs for a known one.
				if (!known)
				{
					devices.Add(args.Device);
					if (OnRouterFound != null)
					{
						OnRouterFound(this, EventArgs.Empty);
					}
				}
			}
			MapPort();
		}

		private void OnDeviceLost(object sender, DeviceEventArgs args)
		{
			SendMessage("TODO: NatUtility.DeviceLost " + devices.Count);
		}

		private void SendMessage(string message)
		{
			if (OnMessage != null)
			{
				OnMessage(this, new PortMapperMessageCallbackArgs(message));
			}
		}
	}
}
