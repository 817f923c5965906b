/*
 * Holds one membership benefit: a name, a description and a BenefitPackageEnum type, each tagged
 * with a Chinese Description attribute label.
 */
using EasyPay.Enums;
using System.ComponentModel;

namespace EasyPay.ViewModel.ControlViewModel
{
    public class BenefitModel
    {
        [DescriptionAttribute("权益名称")]
        public string BenefitName { set; get; }


        [DescriptionAttribute("权益描述")]
        public string BenefitDesc { set; get; }


        [DescriptionAttribute("权益类型")]
        public BenefitPackageEnum BenefitType { set; get; }
    }
}
