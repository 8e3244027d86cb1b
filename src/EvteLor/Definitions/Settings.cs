/*
 * Holds display, content-path and frame-rate settings; Resolution stores only a width plus an
 * aspect ratio and derives the height from them.
 */
using System;
using EvteLor.Definitions;
using Base3DWrappers;

namespace EvteLor.Definitions
{
    public class Settings
    {
        public SizeClass ResolutionAspectRatio = new SizeClass(16, 9);
        public SizeClass Resolution
        {
            get
            {
                // For 16:9 the ratio is 9/16 = 0.5625, so width 640 gives height 360.
                float ratioHeight = (float)ResolutionAspectRatio.Height / (float)ResolutionAspectRatio.Width;
                // The cast truncates, so 1000 × 0.5625 = 562.5 gives 562.
                return new SizeClass(ResolutionWidth, (int)(ResolutionWidth * ratioHeight));
            }
            set
            {
                // The whole size becomes the aspect ratio, so setting 800×600 reads back as
                // 800×600.
                this.ResolutionAspectRatio = value;
                this.ResolutionWidth = value.Width;
            }
        }
        public int ResolutionWidth = 640;

        public String ContentDirectory = "";

        public int MaxRenderFPS = 30;

        public int PhysicsFPS = 60;
        public int AnimationFPS = 60;

    }
}
