/*
 * Holds order numbers with their creation times plus an upload time. The constructor creates an
 * empty list, so OrderInfo is not null after construction.
 */
using System;
using System.Collections.Generic;

namespace EasyPay.Model
{
    public class LocalStorageOrderModel
    {
        public DateTime UpLoadTime { get; set; }
        public List<OrderInfo> OrderInfo { get; set; }
        public LocalStorageOrderModel()
        {
            OrderInfo = new List<OrderInfo>();
        }
    }

    public class OrderInfo
    {
        public DateTime CreationTime { get; set; }
        public string OrderNo { get; set; }
    }
}
