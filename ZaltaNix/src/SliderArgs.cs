namespace ZaltaNix
{
    /// <summary>
    /// The value that a KSlider reports with SliderValueChanging and SliderValueChanged.
    /// </summary>
    public class SliderArgs
    {
        private float value;

        public SliderArgs(float value)
        {
            this.value = value;
        }

        public float Value
        {
            get { return value; }
        }
    }
}
