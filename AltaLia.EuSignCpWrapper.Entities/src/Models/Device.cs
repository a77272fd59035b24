/*
 * Pairs a key device's index with its name; KeyProvider holds a list of these.
 */
namespace AltaLia.EuSignCpWrapper.Entities.Models
{
    public class Device
    {
        public int Index { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Leaves Index at zero and Name null.
        /// </summary>
        public Device()
        {

        }

        public Device(int index, string name)
        {
            this.Index = index;
            this.Name = name;
        }
    }
}
