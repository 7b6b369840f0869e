/*
 * Builds the relative upload path and the saved file name from plain string concatenation.
 */
namespace ZalvaDex.OA
{
    /// <summary>
    /// 上传文件的路径与文件名
    /// </summary>
    public static class MyFunPath
    {
        /// <summary>
        /// 上传目录（相对网站根目录）：upload/模块/部门/用户/办公类型/subDir/fileName
        /// </summary>
        public static string UploadGetPhyPath(string module, int deptId, long userId, string officeType, string subDir, string fileName)
        {
            // subDir is joined to fileName with no separator, so it needs its own trailing "/":
            // ("mgmt", 3, 7, "ancmt", "a/", "x.txt") gives upload/mgmt/3/7/ancmt/a/x.txt.
            return "upload/" + module + "/" + deptId + "/" + userId + "/" + officeType + "/" + subDir + fileName;
        }

        /// <summary>
        /// 保存用的文件名：key_at_原文件名
        /// </summary>
        public static string GetNewFileName(string key, string name)
        {
            // Key "k1" and name "a.pdf" give "k1_at_a.pdf".
            return key + "_at_" + name;
        }
    }
}
