using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace zaltania.StandbyHelper.App
{
    /// <summary>
    /// The machine's load, read afresh from the performance counters at each get: CPU in percent,
    /// disk and network in KB/sec.
    /// </summary>
    public class PCUsage : IDisposable
    {
        /// <summary>
        /// The counters stay open until Dispose.
        /// </summary>
        private PerformanceCounter _cpu;
        private PerformanceCounter _disk;
        private List<PerformanceCounter> _network = new List<PerformanceCounter>();

        public PCUsage()
        {
            _cpu = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            _disk = new PerformanceCounter("PhysicalDisk", "Disk Bytes/sec", "_Total");
            // Interfaces are listed once, here. One added later is not counted, and with none
            // Network stays 0.
            foreach (string instance in new PerformanceCounterCategory("Network Interface").GetInstanceNames())
                _network.Add(new PerformanceCounter("Network Interface", "Bytes Total/sec", instance));
        }

        public float CPU
        {
            // The first NextValue of a rate counter returns 0, since it needs two samples. Later
            // reads give the value since the previous read.
            get { return _cpu.NextValue(); }
        }

        public float Disk
        {
            // Bytes to KB: 2,097,152 bytes/sec reads as 2048.
            get { return _disk.NextValue() / 1024; }
        }

        /// <summary>
        /// The sum over all network interfaces.
        /// </summary>
        public float Network
        {
            get
            {
                float bytes = 0;
                foreach (PerformanceCounter counter in _network)
                    bytes += counter.NextValue();

                return bytes / 1024;
            }
        }

        public void Dispose()
        {
            _cpu.Dispose();
            _disk.Dispose();
            foreach (PerformanceCounter counter in _network)
                counter.Dispose();
        }
    }
}
