// remote calls delegtes
namespace Network.Core
{
    /// <summary>
    /// Each callback takes a typed result first and an int status second; the nine delegates differ
    /// only in the result type.
    /// </summary>
    public delegate void cbResultBool( bool result, int status );
    public delegate void cbResultByte( byte result, int status );
    /// <summary>
    /// The result here uses the same byte-keyed dictionary type that IEndPoint uses for remote call
    /// data.
    /// </summary>
    public delegate void cbResultDictionary( System.Collections.Generic.Dictionary<byte, object> result, int status );
    public delegate void cbResultDouble( double result, int status );
    public delegate void cbResultFloat( float result, int status );
    public delegate void cbResultInt( int result, int status );
    public delegate void cbResultLong( long result, int status );
    public delegate void cbResultShort( short result, int status );
    public delegate void cbResultString( string result, int status );
}
