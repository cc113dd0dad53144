using AxZKFPEngXControl;
using MenuRole.Forms;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 指纹登记（读头为替身控件，按压由 Press 给出）
    /// </summary>
    public class FingerRegisterTests
    {
        [Fact]
        public void EnrolAFingerForTheEditedUserAndRecogniseItAgain()
        {
            Start.Plugins plugins = Support.Compose("LanteBex");
            // Rows from earlier runs are removed, so the new template gets a fresh number and
            // number 900 belongs only to the stored finger.
            Support.Execute("delete from t_SYS_UserFinger where FingerFPID = 900 or FingerTemplate = @s0", "@s0", "finger-new");
            Support.Execute("insert into t_SYS_UserFinger (UserNo, FingerFPID, FingerTemplate, Notes, CreateTime) values (@s0, 900, @s1, @s2, getdate())", "@s0", "level-1", "@s1", "finger-stored", "@s2", "");
            MenuRole.Model.UserModel user = new MenuRole.Model.UserModel() { UserName = "level-2", UserNickName = "level-2", Notes = "", IsValid = 1, CardNo = "", FaceNo = "" };
            using (frm_UserAUser dialog = new frm_UserAUser(Support.Config, plugins.Languages, user))
            {
                dialog.Show();
                ListBox fingers = Support.Get<ListBox>(dialog, "lstFinger");
                int before = fingers.Items.Count;
                frm_FingerRegister register = null;
                Support.Modal(() => Support.Get<Button>(dialog, "btnFinger").PerformClick(), dialog: f =>
                {
                    register = (frm_FingerRegister)f;
                    AxZKFPEngX reader = Support.Get<AxZKFPEngX>(f, "axZKFPEngX1");
                    Label message = Support.Get<Label>(f, "lblMsg");
                    // 打开窗口即连接读头并载入已登记的指纹
                    Assert.True(Support.Wait(() => message.Text == "指纹设备连接成功"));
                    // The condition never holds, so this is a fixed pause of the bound's length.
                    // It gives the window time to load the stored fingerprints after the connect
                    // message.
                    Support.Wait(() => false, 1);

                    // A full enrolment: start registering, press twice, and return the messages
                    // raised by the third press.
                    System.Func<string, string> enrol = template =>
                    {
                        Support.Get<Button>(f, "btnRegister").PerformClick();
                        reader.Press(template, 0);
                        reader.Press(template, 0);
                        return string.Join("|", Support.Modal(() => reader.Press(template, 0)));
                    };
                    // A press with 1 as second argument is rejected for quality and not counted.
                    // Here the good presses run 1, then 2, then 3, and the third gives success.
                    Support.Get<Button>(f, "btnRegister").PerformClick();
                    Assert.Equal("指纹登记开始,请按压3次指纹", message.Text);
                    reader.Press("finger-new", 0);
                    Assert.Equal("已登记1次,需再按指纹2次", message.Text);
                    reader.Press("finger-new", 1);
                    Assert.Equal("当前指纹质量不合格", message.Text);
                    reader.Press("finger-new", 0);
                    Assert.Equal("登记成功", string.Join("|", Support.Modal(() => reader.Press("finger-new", 0))));
                    object fpid = Support.Scalar("select FingerFPID from t_SYS_UserFinger where FingerTemplate = @s0", "@s0", "finger-new");
                    // Enrolling either template again reports the owner and number instead of
                    // storing it. So after closing, the list grows by exactly one and the template
                    // belongs to the edited user.
                    Assert.Equal("当前指纹已登记,用户编号[level-2],指纹编号[" + fpid + "]", enrol("finger-new"));
                    Assert.Equal("当前指纹已登记,用户编号[level-1],指纹编号[900]", enrol("finger-stored"));
                    f.Close();
                });
                Assert.Equal("level-2", Support.Scalar("select UserNo from t_SYS_UserFinger where FingerTemplate = @s0", "@s0", "finger-new"));
                Assert.Equal(before + 1, fingers.Items.Count);
            }
        }
    }
}
