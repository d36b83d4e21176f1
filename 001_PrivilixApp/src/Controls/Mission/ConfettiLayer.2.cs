/*
 * Turns burst requests into short-lived particles and animates them. Burst only enqueues, and does
 * nothing while not animating. OnUpdate drains the queue into _bits, then applies gravity, drag,
 * spin and ageing. OnDraw paints each bit as a rotated strip.
 */
using System.Collections.Concurrent;
using System.Numerics;
using Microsoft.Graphics.Canvas;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// Success confetti and shatter fall-out. Bursts are queued from any thread and drawn
/// here as oriented particles with gravity and drag.
/// </summary>
public sealed class ConfettiLayer : Win2DHost
{
    private readonly ConcurrentQueue<(Vector2 Origin, bool Shatter)> _requests = new();
    private readonly List<Bit> _bits = new();
    private readonly Random _rng = new();

    private struct Bit
    {
        public Vector2 Pos;
        public Vector2 Vel;
        public float Rot;
        public float Spin;
        public float Size;
        public Windows.UI.Color Color;
        public float Life;
    }

    private static readonly Windows.UI.Color[] Palette =
    {
        Hud.Blue, Hud.Indigo, Hud.Green, Hud.Red, Hud.BlueLight, Hud.IndigoLight,
    };

    private static readonly Windows.UI.Color[] Shards =
    {
        Hud.Red, Hud.RedLight, Hud.Indigo, Hud.Slate, Hud.Ink,
    };

    public ConfettiLayer() : base(60) { }

    protected override Privilix.Licensing.MotionLevel RequiredLevel => Privilix.Licensing.MotionLevel.Full;

    protected override bool HideWhenStill => true;

    public void Burst(Vector2 origin, bool shatter = false)
    {
        if (IsAnimating)
        {
            _requests.Enqueue((origin, shatter));
        }
    }

    protected override void OnUpdate(float dt)
    {
        while (_requests.TryDequeue(out var request))
        {
            // A shatter spawns 320 bits on a 60 px ring at 160–800 px/s, with a 60 px/s upward
            // kick. Confetti spawns 240 bits at the origin at 220–740 px/s, with a 260 px/s upward
            // kick.
            var count = request.Shatter ? 320 : 240;
            for (var i = 0; i < count; i++)
            {
                var angle = (float)(_rng.NextDouble() * Math.PI * 2);
                var speed = (request.Shatter ? 160f : 220f) + (float)_rng.NextDouble() * (request.Shatter ? 640f : 520f);
                _bits.Add(new Bit
                {
                    Pos = request.Origin + (request.Shatter
                        ? new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 60f
                        : Vector2.Zero),
                    Vel = new Vector2(MathF.Cos(angle) * speed, MathF.Sin(angle) * speed - (request.Shatter ? 60 : 260)),
                    Rot = (float)(_rng.NextDouble() * Math.PI * 2),
                    Spin = ((float)_rng.NextDouble() - 0.5f) * 14f,
                    Size = 5f + (float)_rng.NextDouble() * 6f,
                    Color = request.Shatter ? Shards[_rng.Next(Shards.Length)] : Palette[_rng.Next(Palette.Length)],
                    Life = 1f,
                });
            }
        }
        // Iterating backwards means RemoveAt never skips a bit. Bit is a struct, so the modified
        // copy must be written back.
        for (var i = _bits.Count - 1; i >= 0; i--)
        {
            var bit = _bits[i];
            bit.Vel.Y += 620f * dt;
            // Multiplying by 0.55^dt keeps 55% of velocity per second at any frame rate.
            bit.Vel *= MathF.Pow(0.55f, dt);
            bit.Pos += bit.Vel * dt;
            bit.Rot += bit.Spin * dt;
            // A bit lives about 2.6 s.
            bit.Life -= dt * 0.38f;
            if (bit.Life <= 0)
            {
                _bits.RemoveAt(i);
            }
            else
            {
                _bits[i] = bit;
            }
        }
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Windows.Foundation.Size size)
    {
        foreach (var bit in _bits)
        {
            ds.Transform = Matrix3x2.CreateRotation(bit.Rot) * Matrix3x2.CreateTranslation(bit.Pos);
            // Strips are half as tall as they are wide and centred on the bit. Alpha stays 1 until
            // Life drops below about 0.71, then fades over the last 1.9 s.
            ds.FillRectangle(-bit.Size / 2, -bit.Size / 4, bit.Size, bit.Size / 2,
                Hud.A(bit.Color, Math.Clamp(bit.Life * 1.4, 0, 1)));
        }
        ds.Transform = Matrix3x2.Identity;
    }
}
