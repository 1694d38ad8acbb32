/*
 * Holds the state for one photo cell in a data-file gallery: the file value shown, an optional
 * offline-work id, and a read-only flag. Each setter compares the incoming value with the stored
 * one and acts only when they differ. It then raises a changing notification, stores the value and
 * raises a changed notification, so listeners see the old value first and the new one after.
 */
using System;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Common.DataFilePhotoGallery
{
    public class DataPhotoCellViewerViewModel : Lib.Tools.BaseModel
    {
        DataFileValue dataFileValue;
        public DataFileValue DataFileValue
        {
            get
            {
                return dataFileValue;
            }
            set
            {
                if (dataFileValue != value)
                {
                    RaisePropertyChanging("DataFileValue");
                    dataFileValue = value;
                    RaisePropertyChanged("DataFileValue");
                }
            }
        }

        Nullable<Int64> idOfflineWork;
        public Nullable<Int64> IdOfflineWork
        {
            get
            {
                return idOfflineWork;
            }
            set
            {
                // Lifted nullable comparison treats two nulls as equal, so setting null when
                // already null raises no notifications.
                if (idOfflineWork != value)
                {
                    RaisePropertyChanging("IdOfflineWork");
                    idOfflineWork = value;
                    RaisePropertyChanged("IdOfflineWork");
                }
            }
        }

        public bool readOnly = false;
        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }
            set
            {
                if (readOnly != value)
                {
                    RaisePropertyChanging("ReadOnly");
                    readOnly = value;
                    RaisePropertyChanged("ReadOnly");
                }
            }
        }
    }
}
