// Replacement for Emgu CV over OpenCvSharp: the enum members this solution uses, valued as OpenCV's own.
namespace Emgu.CV.CvEnum
{
    public enum ThresholdType { Otsu = 8 }

    public enum MorphShapes { Rectangle = 0 }

    public enum MorphOp { Open = 2 }

    public enum BorderType { Reflect = 2 }

    public enum LineType { EightConnected = 8 }

    public enum FontFace { HersheySimplex = 0 }

    public enum RetrType { Ccomp = 2 }

    public enum ChainApproxMethod { ChainApproxSimple = 2 }

    public enum RotateFlags { Rotate90Clockwise = 0 }
}
