/*
 * Holds the outcome of an operation as a data contract with four members: a category, a numeric
 * code, a data string and a message. Constructors chain from fewer arguments to more. The
 * type-only constructor first derives a code from the category, and any constructor given an
 * explicit code then overwrites it.
 */
namespace CALBEREL.Atlas.Web.ServerPush.Base
{
  [System.Runtime.Serialization.DataContract]
  public class Result
  {
    private ResultCodes resultCode;

    private string resultData;

    private string resultMessage;

    private ResultTypes resultType;

    /// <summary>
    /// Starts both enums at Unknown and both strings at null; every other constructor runs this
    /// first through chaining.
    /// </summary>
    public Result()
    {
      this.ResultCode = ResultCodes.Unknown;
      this.ResultData = null;
      this.ResultMessage = null;
      this.ResultType = ResultTypes.Unknown;
    }

    public Result(ResultTypes resultType)
      : this()
    {
      // Maps the category to the code of the same name, so new Result(ResultTypes.Info) gets
      // ResultCode Info (40000000). Alias members such as Ok or Failure share values with Success
      // and Error, so they match those cases.
      switch (resultType)
      {
        case ResultTypes.CredentialsMissing:
          this.resultCode = ResultCodes.CredentialsMissing;
          break;
        case ResultTypes.Error:
          this.resultCode = ResultCodes.Error;
          break;
        case ResultTypes.EventList:
          this.resultCode = ResultCodes.EventList;
          break;
        case ResultTypes.Info:
          this.resultCode = ResultCodes.Info;
          break;
        case ResultTypes.KeepAlive:
          this.resultCode = ResultCodes.KeepAlive;
          break;
        case ResultTypes.Success:
          this.resultCode = ResultCodes.Success;
          break;
        // NoPermit has no matching case and ends here, giving ResultCode Unknown (99999999).
        default:
          this.resultCode = ResultCodes.Unknown;
          break;
      }

      this.ResultType = resultType;
    }

    public Result(ResultTypes resultType, ResultCodes resultCode)
      : this(resultType)
    {
      // Replaces the code derived from the type, so (Error, ErrorGenericTimeout) ends with
      // 20000020 rather than 20000000.
      this.ResultCode = resultCode;
    }

    public Result(ResultTypes resultType, string resultData)
      : this(resultType)
    {
      this.ResultData = resultData;
    }

    public Result(ResultTypes resultType, ResultCodes resultCode, string resultData)
      : this(resultType, resultCode)
    {
      this.ResultData = resultData;
    }

    /// <summary>
    /// Goes through the (type, data) constructor, so the code stays the one derived from the
    /// category.
    /// </summary>
    public Result(ResultTypes resultType, string resultData, string resultMessage)
      : this(resultType, resultData)
    {
      this.ResultMessage = resultMessage;
    }

    public Result(ResultTypes resultType, ResultCodes resultCode, string resultData, string resultMessage)
      : this(resultType, resultCode, resultData)
    {
      this.ResultMessage = resultMessage;
    }

    [System.Runtime.Serialization.DataMember]
    public ResultCodes ResultCode
    {
      get
      {
        return this.resultCode;
      }

      set
      {
        this.resultCode = value;
      }
    }

    [System.Runtime.Serialization.DataMember]
    public string ResultData
    {
      get
      {
        return this.resultData;
      }

      set
      {
        this.resultData = value;
      }
    }

    [System.Runtime.Serialization.DataMember]
    public string ResultMessage
    {
      get
      {
        return this.resultMessage;
      }

      set
      {
        this.resultMessage = value;
      }
    }

    [System.Runtime.Serialization.DataMember]
    public ResultTypes ResultType
    {
      get
      {
        return this.resultType;
      }

      set
      {
        this.resultType = value;
      }
    }
  }
}
