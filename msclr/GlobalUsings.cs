global using CaptureMode = CaptureDotNet.CaptureMode;
