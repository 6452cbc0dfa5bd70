namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// What the project viewer showed last: the parameters of its value panels and spectra, per
    /// kind of project, and the cursor and scale of its spectra.
    /// </summary>
    public struct PreViewerPreferences
    {
        public string[] valuePanelRecentListFFT;
        public string[] valuePanelParamFFT;
        public string[] fftSpectrumParams;
        public float fftCursorFrequency;
        public string[] fftToneSmileyVisibility;
        public string[] valuePanelRecentListSLM;
        public string[] valuePanelLargeRecentListSLM;
        public string[] valuePanelParamsSLM;
        public string[] valuePanelRecentListCPB;
        public string[] valuePanelParamsCPB;
        public string[] spectrumParams;
        public string cursorFrequency;
        public short min;
        public short max;
        public string[] valuePanelRecentListRT;
        public string[] valuePanelParamsRT;
        public string[] spectrumParamsRT;
        public string cursorFrequencyRT;
        public short maxRT;
    }
}
