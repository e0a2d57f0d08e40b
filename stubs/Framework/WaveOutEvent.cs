// Stand-in for NAudio.WinMM's WaveOutEvent where winmm.dll is missing (not Windows): it consumes the
// provider as an output device would, in real time, prints what it played, then reports Stopped.
using System;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveOutEvent : IDisposable
    {
        private IWaveProvider _provider;

        public PlaybackState PlaybackState { get; private set; } = PlaybackState.Stopped;

        public void Init(IWaveProvider waveProvider)
        {
            _provider = waveProvider;
        }

        public void Play()
        {
            PlaybackState = PlaybackState.Playing;
            new Thread(() =>
            {
                byte[] buffer = new byte[_provider.WaveFormat.AverageBytesPerSecond / 10];
                long total = 0;
                int read;
                while (PlaybackState == PlaybackState.Playing && (read = _provider.Read(buffer, 0, buffer.Length)) > 0)
                {
                    total += read;
                    Thread.Sleep(read * 1000 / _provider.WaveFormat.AverageBytesPerSecond);
                }
                Console.WriteLine("[audio stand-in] played {0}, {1} bytes, {2:0.00} s", _provider.WaveFormat, total, (double)total / _provider.WaveFormat.AverageBytesPerSecond);
                PlaybackState = PlaybackState.Stopped;
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            PlaybackState = PlaybackState.Stopped;
        }
    }
}
