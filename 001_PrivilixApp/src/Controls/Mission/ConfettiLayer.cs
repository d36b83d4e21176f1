/*
 * Turns burst requests into short-lived paper bits that fly out from a point, fall, slow down,
 * spin and fade. Burst only queues an origin and a mode. OnUpdate drains that queue into the
 * particle list, then moves each particle and removes the ones that have expired. OnDraw paints
 * each particle as a rotated strip. Only the request queue is concurrent, so OnUpdate and OnDraw
 * are the only code that touches the particle list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Numerics;
using Privilix.Licensing;
using Microsoft.Graphics.Canvas;
using Windows.UI;

namespace Privilix.App.Controls.Mission;

public sealed class ConfettiLayer : Win2DHost
{
    /// <summary>
    /// Holds requests until the next OnUpdate, so a caller of Burst never touches the particle list
    /// directly.
    /// </summary>
    private readonly ConcurrentQueue<(Vector2 origin, bool shatter)> _requests = new();
    private readonly List<Bit> _bits = new();
    private readonly Random _rng = new();
    private static readonly Color[] Palette = [Hud.Blue, Hud.Indigo, Hud.Green, Hud.Red,
        Hud.BlueLight, Hud.IndigoLight];
    /// <summary>
    /// Used instead of Palette when a burst is in shatter mode.
    /// </summary>
    private static readonly Color[] Shards = [Hud.Red, Hud.RedLight, Hud.Indigo, Hud.Slate, Hud.Ink];

    public ConfettiLayer() : base(60) { }
    protected override MotionLevel RequiredLevel => MotionLevel.Full;
    protected override bool HideWhenStill => true;

    /// <summary>Burst at a point; shatter mode is for error cells.</summary>
    public void Burst(Vector2 origin, bool shatter = false)
    {
        // Bursts asked for while not animating are dropped, not kept for later.
        if (IsAnimating) _requests.Enqueue((origin, shatter));
    }

    protected override void OnUpdate(float dt)
    {
        while (_requests.TryDequeue(out var req))
        {
            var (origin, shatter) = req;
            // A shatter burst spawns 320 bits on a ring of radius 60 at speeds from 160 to 800,
            // with a small upward kick of 60. A normal burst spawns 240 bits at the point itself
            // at speeds from 220 to 740, with a kick of 260 so they arc upward first.
            var count = shatter ? 320 : 240;
            for (var i = 0; i < count; i++)
            {
                var angle = (float)(_rng.NextDouble() * Math.PI * 2);
                var speed = (shatter ? 160f : 220f) + (float)_rng.NextDouble() * (shatter ? 640 : 520);
                _bits.Add(new Bit
                {
                    Pos = origin + (shatter ? new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 60 : Vector2.Zero),
                    Vel = new Vector2(MathF.Cos(angle) * speed, MathF.Sin(angle) * speed - (shatter ? 60f : 260f)),
                    Rot = (float)(_rng.NextDouble() * Math.PI * 2),
                    Spin = (float)(_rng.NextDouble() - 0.5) * 14,
                    Size = 5 + (float)_rng.NextDouble() * 6,
                    Color = shatter ? Shards[_rng.Next(Shards.Length)] : Palette[_rng.Next(Palette.Length)],
                    Life = 1.0f,
                });
            }
        }
        // The loop runs backwards so RemoveAt never skips the next entry. Bit is a struct, so each
        // updated copy must be written back.
        for (var i = _bits.Count - 1; i >= 0; i--)
        {
            var bit = _bits[i];
            bit.Vel.Y += 620 * dt;                    // gravity
            // Pow(0.55, dt) keeps decay at 0.55 per second whatever the frame rate: two 0.5 s
            // steps also give 0.55.
            bit.Vel *= MathF.Pow(0.55f, dt);          // drag
            bit.Pos += bit.Vel * dt;
            bit.Rot += bit.Spin * dt;
            bit.Life -= dt * 0.38f;                   // ~2.6s
            if (bit.Life <= 0) _bits.RemoveAt(i); else _bits[i] = bit;
        }
    }

    struct Bit
    {
        public Vector2 Pos;
        public Vector2 Vel;
        public float Rot, Spin, Size, Life;
        public Color Color;
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, global::Windows.Foundation.Size size)
    {
        foreach (var b in _bits)
        {
            ds.Transform = Matrix3x2.CreateRotation(b.Rot) * Matrix3x2.CreateTranslation(b.Pos);
            // The strip is Size by Size/2, centred on the origin before it is rotated and moved.
            // Alpha Life×1.4 stays fully opaque until Life falls below about 0.71.
            ds.FillRectangle(-b.Size / 2, -b.Size / 4, b.Size, b.Size / 2,
                Hud.A(b.Color, Math.Clamp(b.Life * 1.4, 0, 1)));
        }
        // Resets the transform so later drawing on this session is not rotated.
        ds.Transform = Matrix3x2.Identity;
    }
}
