/*
 * Eases a value toward a target kept within min and max as time passes. Scroll sets a new target
 * and restarts the clock. Each Tick adds elapsed time and places pCurrent on a cubic curve until
 * tScroll has passed. Snap jumps straight to the target with no motion.
 */
using System;

namespace winboingo
{
    public class Animator
    {
        double tCurrent;
        double tEnd;
        double pStart;
        double vStart;

        public double pCurrent;
        public double pEnd;

        readonly double pMax;
        readonly double pMin;
        readonly double tScroll = 500;

        public Animator(double initial, double min, double max, double scroll)
        {
            pCurrent = initial;
            pEnd = initial;
            pMax = max;
            pMin = min;
            tScroll = scroll;

            tEnd = 1;
            tCurrent = 1;
            vStart = 0;
        }

		public void Snap(double pNew)
		{
			double p = Fit(pNew);
			pCurrent = p;
			pEnd = p;

			tEnd = 1;
			tCurrent = 1;
			vStart = 0;
		}

        double Fit(double p)
        {
            return Math.Min(pMax, Math.Max(pMin, p));
        }

        public void Scroll(double pNewGoal)
        {
			double p = Fit(pNewGoal);
			pStart = pCurrent;
			pEnd = p;
			
			// The old curve's slope at its current progress becomes the new curve's starting
			// slope. At progress 1, vPath is always 0, so a Scroll that starts from rest begins
			// with zero slope.
			vStart = vPath(vStart, tCurrent / tEnd);
			
			tEnd = tScroll;
			tCurrent = 0;
        }

        public bool IsActive()
        {
            return pCurrent != pEnd;
        }

        static double vPath(double k, double p)
        {
            return (3*k - 6) * Math.Pow(p, 2.0) + (-4*k + 6) * p + k;
        }

        static double Path(double k, double p)
        {
            // Path(k,0)=0 and Path(k,1)=1, with start slope k and end slope 0. vPath is its
            // derivative. Path(0,0.5)=0.5, so halfway through tScroll the position is midway.
            return (k - 2) * Math.Pow(p, 3.0) + (-2 * k + 3) * Math.Pow(p, 2.0) + k * p;
        }

        public void Tick(double t)
        {
            tCurrent += t;
            // Overshooting lands exactly on pEnd, so IsActive then returns false.
            if (tCurrent > tEnd)
            {
                // End scroll
                pCurrent = pEnd;
                tCurrent = tEnd;
                vStart = 0;
            }
            else
            {
                pCurrent = pStart + (pEnd - pStart) * Path(vStart, tCurrent / tEnd);
            }
        }

    }
}
