// Stand-in for the printer maker's device SDK (namespace SC70) and for the card printer behind it.
// Written from the callers in src/ only; it talks to no hardware. The types here are the ones the
// callers use: the job-finished callback, job info, text drawing info and the printer settings.
using System;

namespace SC70
{
    public class SmartComm70
    {
        /// <summary>Job-finished callback; the argument points at an S70CBParam.</summary>
        public delegate uint S70CBPROC(IntPtr pcbres_ptr);

        /// <summary>Callback parameter block; the callers read it but use no field.</summary>
        public struct S70CBParam { }

        public struct JOBINFO { public int jobid; public int remain; }

        public struct DT2INFO
        {
            public int x, y, cx, cy, rotate, align, color;
            public string szFaceName;
            public byte style;
            public int fontHeight, fontWidth, option;
        }

        public struct SMART70_DEVMODE { public DEVMODE70_PUBLIC devmode; public OEMDEV70 oemdev; public byte[] reserved; }

        public struct DEVMODE70_PUBLIC
        {
            public short dmOrientation;
            public short dmPrintQuality;
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        public struct OEMDEV70
        {
            public int dwPrtSide;
            public int dwPrtQuality;
            public int dwPrtFlipFront;
            public int dwPrtFlipBack;
            public int dwASMain;
            public int dwASYellow;
            public int dwASMagenta;
            public int dwASCyan;
            public int dwASBlack;
            public int dwASOverlay;
            public int dwASBPText;
            public int dwASBPDot;
            public int dwASBPThreshold;
            public int dwASBPDitherDegree;
            public int dwASBPResin;
            public int dwASErase;
            public int dwASWaitInRFUse;
            public int dwASWaitInRFSide;
            public int dwASWaitInRFPos;
            public int dwASWaitInRFTime;
            public int dwASWaitExRFUse;
            public int dwASWaitExRFSide;
            public int dwASWaitExRFPos;
            public int dwASWaitExRFTime;
            public int dwASWaitExICUse;
            public int dwASWaitExICSide;
            public int dwASWaitExICPos;
            public int dwASWaitExICTime;
            public int dwIOSupply;
            public int dwIOTray;
            public int dwIOOutput;
            public int dwPrtUse;
            public int dwPrtColorFront;
            public int dwPrtColorBack;
            public int dwPrtMediaFront;
            public int dwPrtMediaBack;
            public string strPrtMediaUserFront;
            public string strPrtMediaUserBack;
            public int dwPrtRibbon;
            public int dwPrtSpeed;
            public int dwPrtHeatControl;
            public int dwPrtDither;
            public int dwPrtRibbonSplit;
            public int dwPrtUse2;
            public int dwPrtSide2;
            public int dwPrtColorFront2;
            public int dwPrtColorBack2;
            public int dwPrtMediaFront2;
            public int dwPrtMediaBack2;
            public string strPrtMediaUserFront2;
            public string strPrtMediaUserBack2;
            public int dwPrtRibbon2;
            public int dwPrtQuality2;
            public int dwPrtSpeed2;
            public int dwPrtHeatControl2;
            public int dwPrtFlipFront2;
            public int dwPrtFlipBack2;
            public int dwPrtDither2;
            public int dwPrtRibbonSplit2;
            public int dwLamUse;
            public int dwLamSide;
            public int dwLamOverlay;
            public int dwLamUse2;
            public int dwLamSide2;
            public int dwLamReserved2;
            public int dwEncUse;
            public int dwEncModule;
            public int dwEncInCoer;
            public int dwEncInOption;
            public int dwEncInMagFlip;
            public int dwEncInEncoding;
            public string strEncInTrack1;
            public string strEncInTrack2;
            public string strEncInTrack3;
            public string strEncInJISTrack;
            public int dwEncExCoer;
            public int dwEncExOption;
            public int dwEncExMagFlip;
            public int dwEncExEncoding;
            public string strEncExTrack1;
            public string strEncExTrack2;
            public string strEncExTrack3;
            public string strEncExJISTrack;
            public int dwASCorrectColor;
            public int dwASCorrectMono;
            public int dwASCorrectOverlay;
            public int dwEncInMagRepeat;
            public int dwEncExMagRepeat;
            public int dwOptSeparate;
            public int dwASFastAlignment;
            public int dwPrtAntiAliasing;
            public byte[] reserved;
        }
    }
}
