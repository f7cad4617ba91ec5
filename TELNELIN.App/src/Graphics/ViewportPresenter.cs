/*
 * Renders the latest shared viewport frame into a DXGI composition swap chain shown by a WinUI
 * SwapChainPanel, letterboxed inside a backdrop colour. Attach builds the device at the panel's
 * size, while Resize and SetBackdrop only record requests and signal WakeSignal. Present later
 * applies them under _gate, uploads the newest frame through FrameCopyGate into a dynamic sRGB
 * texture, draws one fullscreen triangle into the aspect-fit viewport, and then presents outside
 * _gate under _presentGate. Any SharpGenException tears every device object down and rebuilds it,
 * with a five-second cooldown after a failed rebuild. Mapping exposes the current panel and frame
 * sizes to other code.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using TELNELIN.Core.Bridge;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using SharpGen.Runtime;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.D3DCompiler;
using Vortice.DXGI;
using Vortice.Mathematics;
using WinRT;

namespace TELNELIN.App.Graphics;

/// <summary>
/// Presents composited viewport frames through WinUI's public
/// SwapChainPanel-to-DXGI swap-chain composition path.
/// </summary>
internal sealed partial class ViewportPresenter : IDisposable
{
    // Fullscreen triangle; uv.y flipped because ring rows are bottom-up.
    private const string ShaderSource = """
        // Fullscreen triangle; uv.y flipped because ring rows are bottom-up.
        struct VSOut { float4 pos : SV_Position; float2 uv : TEXCOORD0; };

        VSOut VSMain(uint id : SV_VertexID)
        {
            float2 uv = float2((id << 1) & 2, id & 2);
            VSOut o;
            o.pos = float4(uv * float2(2.0, -2.0) + float2(-1.0, 1.0), 0.0, 1.0);
            o.uv = float2(uv.x, 1.0 - uv.y);
            return o;
        }

        Texture2D Frame : register(t0);
        SamplerState LinearClamp : register(s0);

        // Linear in (the sRGB SRV decodes on sample), linear out - the sRGB RTV encodes on write.
        // (ASCII only in this source: see CompileShader.)
        float4 PSMain(VSOut i) : SV_Target
        {
            return float4(Frame.Sample(LinearClamp, i.uv).rgb, 1.0);
        }
        """;

    /// <summary>
    /// Packed 0xRRGGBB sRGB bytes, the same layout SetBackdrop builds.
    /// </summary>
    private const int DefaultBackdrop = 0x26262E;

    /// <summary>
    /// Built in the constructor around CopyFrame; Present calls ReadLatest and checks FrameValid,
    /// and ReleaseDeviceLocked invalidates it so a frame from a released device is not redrawn.
    /// </summary>
    private readonly FrameCopyGate _copyGate;

    /// <summary>
    /// Device objects are created together in CreateDeviceLocked and released together in
    /// ReleaseDeviceLocked, and are touched only under _gate.
    /// </summary>
    private ID3D11Device? _device;
    private ID3D11DeviceContext? _context;
    private IDXGISwapChain1? _swapChain;
    private ID3D11RenderTargetView? _backBufferView;
    private ID3D11VertexShader? _vertexShader;
    private ID3D11PixelShader? _pixelShader;
    private ID3D11SamplerState? _sampler;
    private ID3D11Texture2D? _frameTexture;
    private ID3D11ShaderResourceView? _frameView;
    private SwapChainPanel? _panel;
    private DispatcherQueue? _dispatcher;
    /// <summary>
    /// Size of _frameTexture, or zero while no texture exists; PublishMappingLocked copies these
    /// values into the mapping.
    /// </summary>
    private int _frameWidth;
    private int _frameHeight;
    private const long DeviceRetryCooldownMs = 5_000;
    /// <summary>
    /// Starts at zero, so the first creation attempt is never delayed; after a failed rebuild
    /// EnsureDeviceLocked waits until TickCount64 passes this value.
    /// </summary>
    private long _nextDeviceRetryAt;

    // `gate` guards device state. Pages present from UI and background render callbacks; restore/resize from UI.
    private readonly Lock _gate = new();
    /// <summary>
    /// Present runs after _gate is released, so this lock alone keeps it from overlapping
    /// ResizeBuffers or disposal of the swap chain.
    /// </summary>
    private readonly Lock _presentGate = new();
    /// <summary>
    /// Auto-reset, so one waiter wakes per Set; Resize and SetBackdrop set it so a pending change
    /// gets presented even when no new frame arrives.
    /// </summary>
    private readonly AutoResetEvent _wake = new(false);

    // UI-thread geometry and backdrop requests, plus the same requests once the device owns their application.
    private volatile PanelGeometry _requestedGeometry = PanelGeometry.Default;
    /// <summary>
    /// Changed only under _gate, and only by Attach or ApplyRequestsLocked; the device's buffers
    /// always match this value, not the requested one.
    /// </summary>
    private PanelGeometry _appliedGeometry = PanelGeometry.Default;
    private volatile int _requestedBackdrop = DefaultBackdrop;
    private int _appliedBackdrop = DefaultBackdrop;
    /// <summary>
    /// Cached linear clear colour, recomputed only when the applied backdrop changes.
    /// </summary>
    private Color4 _clearColor = ToLinear(DefaultBackdrop);

    /// <summary>
    /// Replaced as a whole by PublishMappingLocked, so readers on other threads see either the old
    /// mapping or the new one.
    /// </summary>
    private volatile ViewportFrameMapping _mapping = ViewportFrameMapping.None;

    /// <summary>Current mapping between the panel's backing pixels and the shared frame's pixels.</summary>
    public ViewportFrameMapping Mapping => _mapping;

    public ViewportPresenter() =>
        _copyGate = new FrameCopyGate(CopyFrame);

    public WaitHandle WakeSignal => _wake;

    /// <summary>
    /// Adopts a live panel and its current backing dimensions.
    /// </summary>
    public void Attach(SwapChainPanel panel, int pixelWidth, int pixelHeight, float scaleX, float scaleY)
    {
        ArgumentNullException.ThrowIfNull(panel);
        using (_gate.EnterScope())
        {
            _panel = panel;
            _dispatcher = panel.DispatcherQueue;
            // Geometry is applied at once rather than through the request path, because the swap
            // chain created just below must have this size.
            _requestedGeometry = PanelGeometry.Clamp(pixelWidth, pixelHeight, scaleX, scaleY);
            _appliedGeometry = _requestedGeometry;
            PublishMappingLocked();
            // Creates a fresh device; if that fails, the cooldown starts and Present keeps
            // returning false until it expires.
            RecoverDeviceLocked();
        }
    }

    public void Detach()
    {
        using (_gate.EnterScope())
        {
            // With no panel, EnsureDeviceLocked will not recreate the device, so Present returns
            // false until the next Attach.
            _panel = null;
            _dispatcher = null;
            ReleaseDeviceLocked();
        }
    }

    /// <summary>Requests resized DXGI buffers and a recomputed composition matrix; buffers change on the next present.</summary>
    public void Resize(int pixelWidth, int pixelHeight, float scaleX, float scaleY)
    {
        // Clamping before the comparison makes repeated degenerate sizes equal; for example width
        // 0 becomes 1 each time, and the second such call returns early.
        PanelGeometry next = PanelGeometry.Clamp(pixelWidth, pixelHeight, scaleX, scaleY);
        if (next == _requestedGeometry)
        {
            return;
        }

        // Only recorded here; ApplyRequestsLocked resizes the buffers on the next Present.
        _requestedGeometry = next;
        _wake.Set();
    }

    /// <summary>Requests host inset colour as sRGB bytes; the next present applies it.</summary>
    public void SetBackdrop(byte r, byte g, byte b)
    {
        // The default backdrop bytes 0x26, 0x26, 0x2E pack to 0x26262E, equal to DefaultBackdrop,
        // so that request returns without waking.
        int packed = (r << 16) | (g << 8) | b;
        if (packed == _requestedBackdrop)
        {
            return;
        }

        _requestedBackdrop = packed;
        _wake.Set();
    }

    /// <summary>
    /// Draws and presents the latest applied inputs. A null reader is valid only while applied backdrop and
    /// geometry requests still require presentation; otherwise an invalid shared frame is a no-op.
    /// </summary>
    public bool Present(ViewportFrameReader? reader)
    {
        bool uploaded;
        using (_gate.EnterScope())
        {
            if (!EnsureDeviceLocked())
            {
                return false;
            }

            try
            {
                // Requests are applied before the upload and draw, so a resize lands in the same
                // frame that uses it.
                bool changedState = ApplyRequestsLocked();
                // True only when a reader was given and a new frame was copied into the texture.
                uploaded = reader != null && _copyGate.ReadLatest(reader);
                // Draws on a new frame, or on a backdrop or geometry change while an earlier
                // upload is still valid. For example, a resize with a null reader and a valid
                // frame redraws the old texture at the new size, but the method still returns
                // false because nothing was uploaded.
                if (!uploaded && (!changedState || !_copyGate.FrameValid))
                {
                    return false;
                }

                // False while no frame texture exists yet, since there is nothing to sample.
                if (!DrawLocked())
                {
                    return false;
                }
            }
            catch (SharpGenException)
            {
                // A failure in any device call rebuilds the whole device; if the rebuild fails
                // too, the cooldown starts.
                RecoverDeviceLocked();
                return false;
            }
        }

        try
        {
            using (_presentGate.EnterScope())
            {
                // Another thread may have released the swap chain between leaving _gate and taking
                // this lock.
                if (_swapChain == null)
                {
                    return false;
                }
                // Sync interval 1 waits for the next vertical blank.
                _swapChain.Present(1, PresentFlags.None).CheckError();
            }
            // Reports whether a new frame was shown, not whether anything was presented.
            return uploaded;
        }
        catch (SharpGenException)
        {
            // Presenting ran outside _gate, so recovery must take it again.
            using (_gate.EnterScope())
            {
                RecoverDeviceLocked();
            }
            return false;
        }
    }

    public void Dispose()
    {
        Detach();
        _wake.Dispose();
    }

    private bool EnsureDeviceLocked()
    {
        // Both objects exist only after a complete CreateDeviceLocked, because a failed creation
        // releases everything.
        if (_swapChain != null && _context != null)
        {
            return true;
        }
        if (_panel == null || Environment.TickCount64 < _nextDeviceRetryAt)
        {
            return false;
        }

        RecoverDeviceLocked();
        return _swapChain != null && _context != null;
    }

    private bool ApplyRequestsLocked()
    {
        bool changed = false;
        // Each volatile request is read once, so the compare and the apply use the same value.
        int backdrop = _requestedBackdrop;
        if (backdrop != _appliedBackdrop)
        {
            _appliedBackdrop = backdrop;
            _clearColor = ToLinear(backdrop);
            changed = true;
        }

        PanelGeometry geometry = _requestedGeometry;
        if (geometry != _appliedGeometry)
        {
            // A size change needs new buffers; a scale change only needs a new composition matrix,
            // so each is handled separately.
            bool sizeChanged = geometry.Width != _appliedGeometry.Width || geometry.Height != _appliedGeometry.Height;
            bool scaleChanged = geometry.ScaleX != _appliedGeometry.ScaleX || geometry.ScaleY != _appliedGeometry.ScaleY;
            _appliedGeometry = geometry;
            if (sizeChanged)
            {
                // Published first, so AspectFitViewport in this present already letterboxes for
                // the new size.
                PublishMappingLocked();
                using (_presentGate.EnterScope())
                {
                    // ResizeBuffers fails while any view of the old buffers is still bound or
                    // alive, so the state is cleared and the view released first.
                    _context!.ClearState();
                    _backBufferView?.Dispose();
                    _backBufferView = null;
                    // A buffer count of zero and Format.Unknown keep the swap chain's existing
                    // count and format.
                    _swapChain!.ResizeBuffers(0, (uint)geometry.Width, (uint)geometry.Height, Format.Unknown);
                    CreateBackBufferViewLocked();
                }
            }
            if (scaleChanged)
            {
                ApplyCompositionScaleLocked();
            }
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Callback handed to FrameCopyGate; it uses the device fields, so it relies on running while
    /// _gate is held.
    /// </summary>
    private unsafe void CopyFrame(ReadOnlySpan<byte> pixels, in ViewportFrameInfo info)
    {
        if (_context == null || _device == null)
        {
            return;
        }

        // The texture is rebuilt only when the frame size changes, and the mapping is republished
        // because the frame size is part of it.
        if (_frameTexture == null || info.Width != _frameWidth || info.Height != _frameHeight)
        {
            _frameView?.Dispose();
            _frameTexture?.Dispose();
            _frameTexture = _device.CreateTexture2D(new Texture2DDescription
            {
                Width = (uint)info.Width,
                Height = (uint)info.Height,
                MipLevels = 1,
                ArraySize = 1,
                Format = Format.R8G8B8A8_UNorm_SRgb,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Dynamic,
                BindFlags = BindFlags.ShaderResource,
                CPUAccessFlags = CpuAccessFlags.Write,
            });
            _frameView = _device.CreateShaderResourceView(_frameTexture);
            _frameWidth = info.Width;
            _frameHeight = info.Height;
            PublishMappingLocked();
        }

        // WriteDiscard is the map mode a dynamic texture allows here; it discards the old
        // contents, so every row is rewritten below.
        MappedSubresource map = _context.Map(_frameTexture, 0, MapMode.WriteDiscard, Vortice.Direct3D11.MapFlags.None);
        try
        {
            int rowBytes = info.Width * 4;
            int mappedPitch = checked((int)map.RowPitch);
            // The mapped row pitch can exceed width times 4, and the span ends at the last row's
            // pixels. For example, width 100, height 3 and pitch 512 give rowBytes 400 and a span
            // of 2*512+400 = 1424 bytes; checked arithmetic throws on overflow instead of
            // wrapping.
            Span<byte> mapped = new((void*)map.DataPointer, checked(((info.Height - 1) * mappedPitch) + rowBytes));
            PitchedFrameCopy.Copy(pixels, rowBytes, mapped, mappedPitch, info.Height);
        }
        finally
        {
            // Unmap runs even if the copy throws, so the texture is not left mapped.
            _context.Unmap(_frameTexture, 0);
        }
    }

    private bool DrawLocked()
    {
        if (_context == null || _backBufferView == null || _frameView == null)
        {
            return false;
        }

        _context.OMSetRenderTargets(_backBufferView);
        // The whole target is cleared before the viewport is narrowed, so the area outside the
        // viewport keeps the clear colour.
        _context.ClearRenderTargetView(_backBufferView, _clearColor);
        _context.RSSetViewport(AspectFitViewport()); // letterbox gutters get the host colour
        _context.IASetPrimitiveTopology(PrimitiveTopology.TriangleList);
        _context.VSSetShader(_vertexShader);
        _context.PSSetShader(_pixelShader);
        _context.PSSetShaderResource(0, _frameView);
        _context.PSSetSampler(0, _sampler);
        // No vertex buffer is bound; the shader builds the triangle from SV_VertexID. Ids 0, 1 and
        // 2 give clip positions (-1,1), (3,1) and (-1,-3), a triangle that covers the whole
        // viewport.
        _context.Draw(3, 0);
        return true;
    }

    /// <summary>Aspect-fit viewport: the shared mapping's letterbox rect, gutters show the host backdrop.</summary>
    private Viewport AspectFitViewport()
    {
        (double x, double y, double w, double h) = _mapping.Letterbox();

        return new Viewport((float)x, (float)y, (float)w, (float)h);
    }

    private void PublishMappingLocked() =>
        _mapping = new ViewportFrameMapping(_appliedGeometry.Width, _appliedGeometry.Height, _frameWidth, _frameHeight);

    private void BindSwapChainLocked()
    {
        if (_panel == null || _dispatcher == null || _swapChain == null)
        {
            return;
        }

        SwapChainPanel panel = _panel;
        IDXGISwapChain1 swapChain = _swapChain;
        // SetSwapChain is called directly only on the panel's UI thread; any other caller queues
        // the call to that thread.
        if (_dispatcher.HasThreadAccess)
        {
            BindSwapChain(panel, swapChain);
        }
        else
        {
            _ = _dispatcher.TryEnqueue(() =>
            {
                using (_gate.EnterScope())
                {
                    // Checked again under _gate, because a Detach or rebuild may replace the panel
                    // or swap chain before the queued call runs.
                    if (_panel == panel && _swapChain == swapChain)
                    {
                        BindSwapChain(panel, swapChain);
                    }
                }
            });
        }
    }

    /// <summary>
    /// The HRESULT from SetSwapChain is discarded.
    /// </summary>
    private static void BindSwapChain(SwapChainPanel panel, IDXGISwapChain1 swapChain) =>
        CastExtensions.As<ISwapChainPanelNative>(panel).SetSwapChain(swapChain.NativePointer);

    private void ApplyCompositionScaleLocked()
    {
        if (_swapChain == null)
        {
            return;
        }
        using IDXGISwapChain2 compositionControl = _swapChain.QueryInterface<IDXGISwapChain2>();
        // The buffers are sized in backing pixels, so scaling by the inverse of the composition
        // scale makes them fit the panel. For example, at scale 1.5 a 1500-pixel-wide buffer
        // covers 1000 panel units.
        compositionControl.MatrixTransform = System.Numerics.Matrix3x2.CreateScale(
            1f / _appliedGeometry.ScaleX,
            1f / _appliedGeometry.ScaleY);
    }

    private void CreateBackBufferViewLocked()
    {
        using ID3D11Texture2D back = _swapChain!.GetBuffer<ID3D11Texture2D>(0);
        // An sRGB view over the swap chain's UNorm buffer, so shader output is sRGB-encoded when
        // it is written.
        _backBufferView = _device!.CreateRenderTargetView(
            back,
            new RenderTargetViewDescription
            {
                Format = Format.R8G8B8A8_UNorm_SRgb,
                ViewDimension = RenderTargetViewDimension.Texture2D,
            });
    }

    private void CreatePipelineLocked()
    {
        // Both stages are compiled from the single ShaderSource string.
        ReadOnlyMemory<byte> vertexBytecode = CompileShader("VSMain", "vs_4_0");
        ReadOnlyMemory<byte> pixelBytecode = CompileShader("PSMain", "ps_4_0");
        _vertexShader = _device!.CreateVertexShader(vertexBytecode.Span);
        _pixelShader = _device.CreatePixelShader(pixelBytecode.Span);
        _sampler = _device.CreateSamplerState(SamplerDescription.LinearClamp);
    }

    private static unsafe ReadOnlyMemory<byte> CompileShader(string entryPoint, string profile)
    {
        // ASCII only: this HLSL has no non-ASCII today.
        byte[] utf8 = Encoding.UTF8.GetBytes(ShaderSource);
        fixed (byte* source = utf8)
        {
            Result result = Compiler.Compile(
                source,
                (nuint)utf8.Length,
                "viewport.hlsl",
                null,
                null,
                entryPoint,
                profile,
                ShaderFlags.None,
                EffectFlags.None,
                out Blob? bytecode,
                out Blob? errors);
            using (errors)
            {
                if (result.Failure)
                {
                    // Compiler errors become a SharpGenException, so a failed compile takes the
                    // same recovery path as any device failure.
                    throw new SharpGenException(result, errors?.AsString());
                }
            }

            using (bytecode)
            {
                return bytecode!.AsMemory();
            }
        }
    }

    private void RecoverDeviceLocked()
    {
        try
        {
            // CreateDeviceLocked releases the old objects first, so a partial build never mixes
            // with a previous device.
            CreateDeviceLocked();
        }
        catch (SharpGenException)
        {
            ReleaseDeviceLocked();
            // Everything is released, so EnsureDeviceLocked sees no swap chain and waits out the
            // cooldown.
            _nextDeviceRetryAt = Environment.TickCount64 + DeviceRetryCooldownMs;
        }
    }

    /// <summary>
    /// Builds the device, a composition swap chain of the panel's size with its sRGB back-buffer
    /// view, and the pipeline, then hands the swap chain to the panel. Any stale device goes first.
    /// </summary>
    private void CreateDeviceLocked()
    {
        ReleaseDeviceLocked();
        D3D11.D3D11CreateDevice(null, DriverType.Hardware, DeviceCreationFlags.BgraSupport, null,
            out _device, out _context).CheckError();
        using IDXGIDevice dxgiDevice = _device!.QueryInterface<IDXGIDevice>();
        using IDXGIAdapter adapter = dxgiDevice.GetAdapter();
        using IDXGIFactory2 factory = adapter.GetParent<IDXGIFactory2>();
        // A flip-model swap effect requires at least two buffers, and AlphaMode.Ignore makes the
        // panel treat the output as opaque.
        _swapChain = factory.CreateSwapChainForComposition(_device, new SwapChainDescription1
        {
            Width = (uint)_appliedGeometry.Width,
            Height = (uint)_appliedGeometry.Height,
            Format = Format.R8G8B8A8_UNorm,
            BufferCount = 2,
            BufferUsage = Usage.RenderTargetOutput,
            SampleDescription = new SampleDescription(1, 0),
            Scaling = Scaling.Stretch,
            SwapEffect = SwapEffect.FlipSequential,
            AlphaMode = AlphaMode.Ignore,
        });
        CreateBackBufferViewLocked();
        CreatePipelineLocked();
        ApplyCompositionScaleLocked();
        // Binding comes last, so the panel receives a swap chain that already has its view,
        // pipeline and scale.
        BindSwapChainLocked();
    }

    private void ReleaseDeviceLocked()
    {
        _frameView?.Dispose();
        _frameTexture?.Dispose();
        _sampler?.Dispose();
        _pixelShader?.Dispose();
        _vertexShader?.Dispose();
        _backBufferView?.Dispose();
        _frameView = null;
        _frameTexture = null;
        _sampler = null;
        _pixelShader = null;
        _vertexShader = null;
        _backBufferView = null;
        // The swap chain is disposed under _presentGate, so it is never freed during a Present.
        using (_presentGate.EnterScope())
        {
            _swapChain?.Dispose();
            _swapChain = null;
        }
        _context?.Dispose();
        _device?.Dispose();
        _context = null;
        _device = null;
        _frameWidth = 0;
        _frameHeight = 0;
        // The frame size is zero at this point, so the published mapping shows that no frame is
        // available.
        PublishMappingLocked();
        // After this, an earlier upload no longer counts as valid, and a backdrop or resize change
        // alone will not redraw.
        _copyGate.Invalidate();
    }

    private sealed record PanelGeometry(int Width, int Height, float ScaleX, float ScaleY)
    {
        public static readonly PanelGeometry Default = new(1, 1, 1f, 1f);

        /// <summary>
        /// Sizes have a floor of 1 and scales a floor of 0.01, so buffer sizes stay valid and the
        /// inverse scales stay finite.
        /// </summary>
        public static PanelGeometry Clamp(int width, int height, float scaleX, float scaleY) =>
            new(Math.Max(1, width), Math.Max(1, height), Math.Max(0.01f, scaleX), Math.Max(0.01f, scaleY));
    }

    private static Color4 ToLinear(int packedSrgb) =>
        new(
            SrgbToLinear(((packedSrgb >> 16) & 0xff) / 255f),
            SrgbToLinear(((packedSrgb >> 8) & 0xff) / 255f),
            SrgbToLinear((packedSrgb & 0xff) / 255f),
            1f);

    /// <summary>
    /// Standard sRGB decoding. For example, byte 0x26 is 0.149, and ((0.149+0.055)/1.055)^2.4 gives
    /// about 0.0194.
    /// </summary>
    private static float SrgbToLinear(float c) =>
        c <= 0.04045f ? c / 12.92f : MathF.Pow((c + 0.055f) / 1.055f, 2.4f);

    /// <summary>
    /// COM view of the panel's native interface; SetSwapChain is its only method.
    /// </summary>
    [ComImport]
    [Guid("63aad0b8-7c24-40ff-85a8-640d944cc325")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ISwapChainPanelNative
    {
        [PreserveSig] int SetSwapChain(nint swapChain);
    }
}
