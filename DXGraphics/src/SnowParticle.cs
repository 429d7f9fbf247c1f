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

        public void update(int dt, double windspeed)
        {
            dt = (int)Math.Floor(scale * dt);
            Position.X = (float)(this.A * Math.Sin(2 * Math.PI * f * t + theta));
            float tmp = Math.Abs((float)Math.Cos(2 * Math.PI * f * t + theta));
            if (tmp < 0.6f) tmp = 0.6f;
            StartPosition.X += (float)windspeed * scale;
            Position.X += StartPosition.X;

            this.t += dt / (50000f);
            this.Position.Y += (dt / (50000f)) * tmp;
        }

        public static SnowParticle Create(Vector3 start, double a, double f, double t, float s)
        {
            SnowParticle sp = new SnowParticle();
            sp.StartPosition = start;
            sp.Position = start;
            sp.A = a;
            sp.f = f;
            sp.theta = t;
            sp.scale = s;
            return sp;
        }

    }
}
