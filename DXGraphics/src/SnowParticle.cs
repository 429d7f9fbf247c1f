/*
 * Moves one particle along a swaying fall. X swings sinusoidally around a start point that wind
 * pushes sideways, and Y advances with time; both are scaled per particle.
 */
using System;
using SlimDX;

namespace DXGraphics
{
    public class SnowParticle
    {
        public Vector3 StartPosition;
        public Vector3 Position;
        public double t;
        public double A;
        public double f;
        public double theta;

        public float scale;

        /// <summary>
        /// dt is scaled and floored first, so scale 0.5 and dt 33 give 16. The sideways swing is
        /// A·sin(2πft+θ), and the fall rate is |cos| of the same phase, kept at 0.6 or more. Wind
        /// moves the start X on every call, whatever dt is.
        /// </summary>
        public void update(int dt, double windspeed)
        {
            dt = (int)Math.Floor(scale * dt);
            Position.X = (float)(this.A * Math.Sin(2 * Math.PI * f * t + theta));
            float fallRate = Math.Abs((float)Math.Cos(2 * Math.PI * f * t + theta));
            if (fallRate < 0.6f) fallRate = 0.6f;
            StartPosition.X += (float)windspeed * scale;
            Position.X += StartPosition.X;

            this.t += dt / (50000f);
            this.Position.Y += (dt / (50000f)) * fallRate;
        }

        public static SnowParticle Create(Vector3 start, double a, double f, double theta, float s)
        {
            SnowParticle sp = new SnowParticle();
            sp.StartPosition = start;
            sp.Position = start;
            sp.A = a;
            sp.f = f;
            sp.theta = theta;
            sp.scale = s;
            return sp;
        }

    }
}
