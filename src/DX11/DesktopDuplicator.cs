using System;
using System.Linq;
using System.Runtime.InteropServices;
using LansaLin.Core.Helpers;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using MapFlags = SharpDX.Direct3D11.MapFlags;
using Resource = SharpDX.DXGI.Resource;

namespace LansaLin.DX11
{
    /// <summary>
    /// Copies the image of one output (monitor) through DXGI desktop duplication, which Windows 8
    /// and later provide.
    /// </summary>
    public class DesktopDuplicator : IDisposable
    {
        private const int FrameTimeout = 500;

        private Device _device;
        private Output1 _output;
        private Texture2D _stagingTexture;
        private OutputDuplication _duplication;
        private readonly int _width;
        private readonly int _height;

        /// <summary>
        /// Opens the output whose device name (such as \\.\DISPLAY1) is deviceName.
        /// </summary>
        public DesktopDuplicator(string deviceName)
        {
            using (var factory = new Factory1())
            {
                var adapter = factory.Adapters1.First(a => a.Outputs.Any(o => o.Description.DeviceName == deviceName));
                _device = new Device(adapter);
                using (var output = adapter.Outputs.First(o => o.Description.DeviceName == deviceName))
                {
                    _output = output.QueryInterface<Output1>();
                }
            }

            var bounds = _output.Description.DesktopBounds;
            _width = bounds.Right - bounds.Left;
            _height = bounds.Bottom - bounds.Top;
            _stagingTexture = new Texture2D(_device, new Texture2DDescription
            {
                CpuAccessFlags = CpuAccessFlags.Read,
                BindFlags = BindFlags.None,
                Format = Format.B8G8R8A8_UNorm,
                Width = _width,
                Height = _height,
                OptionFlags = ResourceOptionFlags.None,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = ResourceUsage.Staging
            });

            Reconnect();
        }

        /// <summary>
        /// Copies the newest desktop image into buffer, 32 bpp and width * 4 bytes a row. When no
        /// new image arrives in time, buffer keeps the previous one.
        /// </summary>
        public void GetLatestFrame(byte[] buffer)
        {
            Resource desktopResource = null;
            try
            {
                if (_duplication == null)
                    throw new DesktopDuplicationException("The desktop duplication is not available.", null);

                OutputDuplicateFrameInformation frameInformation;
                _duplication.AcquireNextFrame(FrameTimeout, out frameInformation, out desktopResource);
                using (var texture = desktopResource.QueryInterface<Texture2D>())
                {
                    _device.ImmediateContext.CopyResource(texture, _stagingTexture);
                }
                _duplication.ReleaseFrame();
            }
            catch (SharpDXException ex) when (ex.ResultCode.Code == SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code)
            {
                return;
            }
            catch (SharpDXException ex) when (ex.ResultCode.Code == SharpDX.DXGI.ResultCode.AccessLost.Result.Code)
            {
                throw new DesktopDuplicationException("Access to the desktop duplication was lost.", ex);
            }
            finally
            {
                desktopResource?.Dispose();
            }

            var box = _device.ImmediateContext.MapSubresource(_stagingTexture, 0, MapMode.Read, MapFlags.None);
            try
            {
                for (int y = 0; y < _height; y++)
                {
                    Marshal.Copy(box.DataPointer + y * box.RowPitch, buffer, y * _width * 4, _width * 4);
                }
            }
            finally
            {
                _device.ImmediateContext.UnmapSubresource(_stagingTexture, 0);
            }
        }

        /// <summary>
        /// Duplicates the output anew. While it can't, as on the secure desktop, GetLatestFrame
        /// keeps throwing DesktopDuplicationException.
        /// </summary>
        public void Reconnect()
        {
            GCHelper.DisposeIfNotNull(ref _duplication);
            try
            {
                _duplication = _output.DuplicateOutput(_device);
            }
            catch (SharpDXException)
            {
                _duplication = null;
            }
        }

        public void Dispose()
        {
            GCHelper.DisposeIfNotNull(ref _duplication);
            GCHelper.DisposeIfNotNull(ref _stagingTexture);
            GCHelper.DisposeIfNotNull(ref _output);
            GCHelper.DisposeIfNotNull(ref _device);
        }
    }
}
