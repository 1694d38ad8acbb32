/*
 * Row is the base of every contract here: it adds the serialized IsNew flag, which the save
 * methods clear after sending, and a change event.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dornebex.Noah.Portable.NoahWebService {
    [DataContract(Name = "Row", Namespace = "http://www.Dornebex.com/noah/")]
    public class Row : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember] public bool IsNew { get; set; }

        protected void RaisePropertyChanged(string propertyName) {
            // The ?. reads the handler once, so nothing is raised when there are no listeners.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
