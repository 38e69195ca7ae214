namespace Framework
{
    /// <summary>
    /// A named telephone number, such as a telecommuter number the user has added.
    /// </summary>
    public class StringTel
    {
        public StringTel(string name, Tel number)
        {
            Name = name;
            Number = number;
        }

        public string Name { get; set; }

        public Tel Number { get; set; }

        public override string ToString()
        {
            return Name + " (" + (Number == null ? string.Empty : Number.ToString()) + ")";
        }
    }
}
