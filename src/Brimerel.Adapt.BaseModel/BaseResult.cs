namespace Brimerel.Adapt.BaseModel
{
    /// <summary>
    /// Result of a call: successful until an error is set.
    /// </summary>
    public class BaseResultRoot
    {
        private string _error;

        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                IsSuccess = false;
            }
        }

        public bool IsSuccess { get; set; } = true;
    }

    public class BaseResult : BaseResultRoot
    {
    }

    public class BaseResult<T> : BaseResultRoot
    {
        public T Result { get; set; }
    }

    public class NullResult
    {
    }
}
