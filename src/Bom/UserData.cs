namespace Bom
{
    /// <summary>
    /// ユーザーデータ(CommonWork.UserData)
    /// </summary>
    public class UserData
    {
    }
}
