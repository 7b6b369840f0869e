using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brasator.FlowCore.Data
{
    /// <summary>
    /// User account record. Id is the numeric key, while UserId, UserNo and UserName are separate
    /// string identifiers and should not be treated as interchangeable.
    /// </summary>
    public class UserData
    {
        /// <summary>
        /// 编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 用户编号
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        public string UserNo { get; set; }

        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 角色
        /// </summary>
        public int RoleId { get; set; }

        /// <summary>
        /// 部门
        /// </summary>
        public int DeptId { get; set; }

        /// <summary>
        /// 职位
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// 安全手机号（手机号打码便于保密）
        /// </summary>
        public string SecureMobile { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// 绑定IP
        /// </summary>
        public string BindIp { get; set; }

        /// <summary>
        /// 用户状态
        /// </summary>
        public int UserStatus { get; set; }

        /// <summary>
        /// 上一次登录
        /// </summary>
        public DateTime? LastPassTime { get; set; }

        /// <summary>
        /// 上一次修改密码
        /// </summary>
        public DateTime? LastChangePass { get; set; }


        /// <summary>
        /// 邮箱容量
        /// </summary>
        public int EmailCapacity { get; set; }

        /// <summary>
        /// 系统用户-头像地址
        /// </summary>
        public string PhotoAvatar { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public int Sex { get; set; }

        /// <summary>
        /// 出生日期
        /// </summary>
        public DateTime? Birthday { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 是否在门户隐藏手机号
        /// </summary>
        public bool IsHideMobile { get; set; } = false;

        /// <summary>
        /// 公司内线
        /// </summary>
        public string TelDept { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 微信号
        /// </summary>
        public string WeChat { get; set; }

        /// <summary>
        /// LinkedIn账号
        /// </summary>
        public string LinkedIn { get; set; }

        /// <summary>
        /// WhatsApp账号
        /// </summary>
        public string WhatsApp { get; set; }

        /// <summary>
        /// Messenger账号
        /// </summary>
        public string Messenger { get; set; }

        /// <summary>
        /// Teams账号
        /// </summary>
        public string Teams { get; set; }

        /// <summary>
        /// 系统用户-默认皮肤
        /// </summary>
        public string Theme { get; set; }

        /// <summary>
        /// 系统用户-默认菜单
        /// </summary>
        public string DefaultMenu { get; set; }

        /// <summary>
        /// 导航栏显示方式
        /// </summary>
        public int NavbarView { get; set; }

        /// <summary>
        /// 是否自动弹出提示
        /// </summary>
        public bool NotificationAutoPop { get; set; }

        /// <summary>
        /// 签章默认颜色
        /// </summary>
        public string EsignColor { get; set; }

        /// <summary>
        /// 签章默认字体大小
        /// </summary>
        public string EsignTipSize { get; set; }

        //Culture语言设置
        public string Culture { get; set; }
        /// <summary>
        /// FIDO2登录用，凭据id (以半角‘；’分隔)
        /// </summary>
        public string CredentialId { get; set; }
        /// <summary>
        /// FIDO2登录用 凭据显示的快捷名称(以半角‘；’分隔)
        /// </summary>
        public string CredentialOptions { get; set; }
        /// <summary>
        /// 其他登录选项 以‘；’分隔
        /// </summary>
        public string MoreOptions { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }
}
