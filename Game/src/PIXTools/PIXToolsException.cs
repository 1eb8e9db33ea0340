namespace PIXTools {
  /// <summary>
  /// Represents exceptions specific to PIX Function calls.
  /// </summary>
  public class PIXToolsException : System.Exception 
  {
    /// <summary>
    /// Default constructor for PIXTools Exceptions.
    /// </summary>
    public PIXToolsException() 
      : base() {
    }

    /// <summary>
    /// The constructor to construct custom exceptions specific to PIX function calls.
    /// </summary>
    /// <param name="message">Exception Message</param>
    public PIXToolsException(string message)  
      : base(message) {
    }
  }
}
