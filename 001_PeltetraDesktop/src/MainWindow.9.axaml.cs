using System; // 引入基礎系統命名空間
using System.Collections.Generic; // 引入泛型集合
using System.Linq; // 引入 LINQ
using System.Threading.Tasks; // 引入 Task
using Avalonia.Controls; // 引入 Avalonia 控制項
using Avalonia.Interactivity; // 引入互動事件
using Peltetra.Domain.DTOs; // 引入 DTO
using Peltetra.Domain.Models; // 引入領域模型

namespace Peltetra.Desktop; // 宣告命名空間

public partial class MainWindow : Window // 宣告主視窗類別
{
    private bool _isLoadingTasks = false; // 勾選事件守衛旗標

    private async void Button_Click(object? sender, RoutedEventArgs e) // 點擊連線事件處理
    {
    }

    private async void GoToPlanning_Click(object? sender, RoutedEventArgs e) // 跳轉學習按鈕事件
    {
    }

   private async void AddTask_Click(object? sender, RoutedEventArgs e) // 新增任務按鈕事件
    {
        // Runs only when the sender is a Button whose Tag holds a string; any other sender or Tag
        // leaves the view unchanged.
        if (sender is Button btn && btn.Tag is string courseId) // 取得課程 ID
        {
            var taskWindow = new TaskDetailWindow(string.Empty); // 建立任務視窗
            // Awaiting the dialog means IsValid and SelectedTask are read only after the window
            // closes.
            await taskWindow.ShowDialog(this); // 開啟互動式彈窗
            if (taskWindow.IsValid == true) // 檢查是否確認按下新增
            {
                // Without a selected task, nothing is built and the view is not reloaded, even
                // after a confirmed dialog.
                if (taskWindow.SelectedTask != null) // 確保有選取任務
                {
                    var taskDto = new TaskDto // 建立 DTO
                    {
                        Title = taskWindow.TaskTitle, // 綁定標題
                        Progress = TaskProgress.NotStarted, // 預設進度
                        Priority = 100, // 預設優先度
                        TargetFocus = taskWindow.SelectedTask.TargetFocus, // 綁定時間
                        ActualDurationMinutes = 0, // 初始實際時間
                        IsCompleted = taskWindow.SelectedTask.IsCompleted, // 綁定完成狀態
                        ScheduledExecutionDate = taskWindow.SelectedTask.ScheduledExecutionDate // 綁定日期
                    };
                    using (var db = new Peltetra.Infrastructure.Data.AppDbContext()) // 開啟資料庫
                    {
                        db.TaskItems.Add(new Peltetra.Domain.Entities.TaskItem // 存為該專案的任務
                        {
                            Title = taskDto.Title, // 標題
                            ProjectId = int.Parse(courseId), // 按鈕 Tag 的專案 ID
                            IsCompleted = taskDto.IsCompleted, // 完成狀態
                            Status = "Open", // 狀態
                            Source = "Local", // 來源
                            CreatedAt = DateTime.Now // 建立時間
                        });
                        await db.SaveChangesAsync(); // 儲存
                    }
                    await UpdateCurrentView(); // 重新讀取畫面
                }
            }
        }
    }
}
