namespace Assets.Scripts.Misc
{
    /// <summary>
    /// The experience a badge is worth and its shown name.
    /// </summary>
    public class ExperienceObject
    {
        public ExperienceObject(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; private set; }

        public string Name { get; private set; }
    }
}
