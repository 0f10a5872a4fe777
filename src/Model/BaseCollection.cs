/*
 * Extends ObservableCollection with a SetProperty helper that lets subclasses store a property
 * value and raise PropertyChanged only when that value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace TELVETO.Model
{

    public class BaseCollection<T> : ObservableCollection<T>,
        INotifyPropertyChanged
    {
        public BaseCollection() : base() { }
        /// <summary>
        /// Returns false without storing when the new value equals the current one or validateValue
        /// rejects the old and new pair; otherwise it stores the value, calls onChanged, then
        /// raises PropertyChanged, discarding any exception a handler throws.
        /// </summary>
        protected virtual bool SetProperty<K>(ref K backingStore, K value,
                [CallerMemberName]string propertyName = "",
                Action onChanged = null,
                Func<K, K, bool> validateValue = null)
        {
            if (EqualityComparer<K>.Default.Equals(backingStore, value))
                return false;

            if (validateValue != null && !validateValue(backingStore, value))
                return false;

            backingStore = value;

            onChanged?.Invoke();

            try
            {
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception)
            { }

            return true;
        }
    }

}
