// Stand-in for Xamanimation: animations described as objects. Nothing draws here, so each animation
// completes at once: Begin sets the final values on its target.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamanimation
{
    public abstract class AnimationBase
    {
        public VisualElement Target { get; set; }

        public string Duration { get; set; } = "1000";

        public int Delay { get; set; }

        public bool RepeatForever { get; set; }

        public virtual Task Begin() => Task.CompletedTask;
    }

    public class FadeToAnimation : AnimationBase
    {
        public double Opacity { get; set; }

        public override Task Begin()
        {
            if (Target != null)
                Target.Opacity = Opacity;
            return Task.CompletedTask;
        }
    }

    public class StoryBoard : AnimationBase
    {
        public List<AnimationBase> Animations { get; } = new List<AnimationBase>();

        public override async Task Begin()
        {
            foreach (var animation in Animations)
            {
                animation.Target = animation.Target ?? Target;
                await animation.Begin();
            }
        }
    }

    public class BeginAnimation : TriggerAction<VisualElement>
    {
        public AnimationBase Animation { get; set; }

        protected override void Invoke(VisualElement sender)
        {
            if (Animation == null)
                return;
            Animation.Target = Animation.Target ?? sender;
            Animation.Begin();
        }
    }

    // Used by the catalogue's XAML to fade images in as they load; loading completes at once here.
    public class AnimationBehavior : Behavior<VisualElement>
    {
        public string AnimationType { get; set; }

        public int DurationFadeIn { get; set; }
    }
}
